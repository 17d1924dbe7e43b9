-- Two sample measurements for the HistoricalQuery example, both in sample.arc: the first at byte
-- 0, the second at byte 1216. The path is relative to the service's folder, 003_BigDataService.
INSERT INTO measurement (time_stamp, file_name, file_path, file_offset, serial, type, test_bench, result, result_id)
VALUES ('2026-01-15 10:00:00', 'sample.arc', '../examples/HistoricalQuery/sample.arc', 0, 'SN-0001', 'Gearbox', 'Bench1', 'OK', 1),
       ('2026-01-15 10:05:00', 'sample.arc', '../examples/HistoricalQuery/sample.arc', 1216, 'SN-0002', 'Gearbox', 'Bench1', 'NOK', 0);
