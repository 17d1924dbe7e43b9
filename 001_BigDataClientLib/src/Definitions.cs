using System;
namespace BigDataClientLib
{
    public enum eClientType
    {
        Controller,
        HistoricalData,
        LiveData
    };

    public enum eLogMessage
    {
        None,
        OnlyErrors,
        WarningsAndErrors,
        All
    }

    public enum eObjectEncoding
    {
        JSON,
        JSONARY
    }

    public enum eQueryType
    {
        HistoricalSql,
        HistoricalArchive,
        LiveData
    }

    public enum eResultType
    {
        /// <summary>
        /// NOK is 0, so an unassigned eResultType reads as NOK, not OK.
        /// </summary>
        NOK,
        OK,
        NotEvaluated,
		SystemError,
	}

    public enum eServerType
    {
        Service,
        Console,
        TasAlyser
    }

    public enum eSocketCommandType
    {
        Info,
        UpdateSingle,
        UpdateAll,
        StopSingle,
        StopAll,
        Shutdown
    }
}
