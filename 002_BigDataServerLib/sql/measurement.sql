-- The measurement database: one row per measurement, its archive file and its results.
CREATE TABLE IF NOT EXISTS measurement (
    pk_ident      serial PRIMARY KEY,
    time_stamp    timestamp,
    file_name     text NOT NULL DEFAULT '',
    file_path     text NOT NULL DEFAULT '',
    file_offset   int NOT NULL DEFAULT 0,
    serial        text NOT NULL DEFAULT '',
    type          text NOT NULL DEFAULT '',
    test_bench    text NOT NULL DEFAULT '',
    base_type     text NOT NULL DEFAULT '',
    result        text NOT NULL DEFAULT '',
    result_id     int NOT NULL DEFAULT 0,
    test_property text NOT NULL DEFAULT '',
    test_kind     text NOT NULL DEFAULT ''
);
