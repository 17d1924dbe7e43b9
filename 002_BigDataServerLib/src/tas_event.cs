/*
 * Holds the event that TCPServer.Signal passes to every live manager, which carries a mode kind, a
 * string parameter and measurement info, together with client error codes where Ok is 0.
 */
using BigDataClientLib;

namespace BigDataServerLib
{
    public enum mode_event
    {
        s_invalid_e = 0,
        s_begin_mode_e,
        s_end_mode_e,
        s_insert_candidate_e,
        s_remove_candidate_e,
        s_abort_test_run_e,
    };

    public enum client_error
    {
        Ok = 0,
        Connection_Error,
        Timeout,
        Busy,
        EndOfTest,
    };

    public struct tas_event
    {
        public mode_event m_e;
        public string m_param;
        public MeasurementInfo m_Info;
    };
}
