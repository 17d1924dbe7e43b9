/*
 * Enumerations shared by the client library; several give second names to existing members, which
 * hold the same value and compare equal.
 */
using System;
namespace BigDataClientLib
{
    public enum eClientType
    {
        Controller,
        HistoricalData,
        LiveData,
        HistoryControl = Controller,
        HistoryData = HistoricalData,
        Tas = LiveData
    };

    /// <summary>
    /// Aliases do not follow declaration order: Error equals WarningsAndErrors (2) and
    /// ErrorAndWarning equals All (3).
    /// </summary>
    public enum eLogMessage
    {
        None,
        OnlyErrors,
        WarningsAndErrors,
        All,
        ErrorAndWarning = All,
        Error = WarningsAndErrors,
        OnlyError = OnlyErrors
    }

    public enum eObjectEncoding
    {
        JSON,
        JSONARY,
        Binary = JSONARY
    }

    public enum eQueryType
    {
        HistoricalSql,
        HistoricalArchive,
        LiveData,
        Alien = LiveData,
        Archive = HistoricalSql,
        Curve = HistoricalArchive
    }

    /// <summary>
    /// NOK is 0, so an unset eResultType field reads as NOK.
    /// </summary>
    public enum eResultType
    {
        NOK,
        OK,
        NotEvaluated,
		SystemError,
	}

    public enum eServerType
    {
        Service,
        Console,
        TasAlyser,
        HistoryClient,
        Archiver
    }

    /// <summary>
    /// GetStatus shares value 2 with UpdateAll, and StopAndRemoveDataService shares value 5 with
    /// Shutdown.
    /// </summary>
    public enum eSocketCommandType
    {
        Info,
        UpdateSingle,
        UpdateAll,
        StopSingle,
        StopAll,
        Shutdown,
        StopDataServices = StopAll,
        StopDataService = StopSingle,
        GetStatus = UpdateAll,
        GetStatusService = UpdateSingle,
        StopAndRemoveDataService = Shutdown
    }
}
