namespace Base
{
    /// <summary>
    /// Severity of a message for Sysout.DisplayUserMessage. The parts of the program name the same
    /// five severities in several ways; each other name stands for one of the five. eNone, eDebug and
    /// eQuery are plain messages shown without a severity.
    /// </summary>
    public enum EMessageSeverity
    {
        eInformational = 0,
        eWarning = 1,
        eIncorrectData = 2,
        eError = 3,
        eFatal = 4,
        eNone = 5,
        eDebug = 6,
        eQuery = 7,

        eInfo = eInformational,
        Info = eInformational,
        eSevInformational = eInformational,
        TRIGNO_MSG_INFORM = eInformational,
        Warning = eWarning,
        Alert = eWarning,
        esSevErrorUserMessage = eIncorrectData,
        Error = eError,
        ERROR = eError,
        eMSSError = eError,
        eErrStop = eError,
        eFatalError = eFatal,
        Critical = eFatal,
        SevereError = eFatal,
        eMsgCritical = eFatal
    }

    /// <summary>
    /// How Sysout.DisplayUserMessage also asks the user: not at all, with an OK box, or with an
    /// OK/Cancel box.
    /// </summary>
    public enum EDUMOptions
    {
        eDUMONone = 0,
        eConfirmDialog = 1,
        eOKCancelDialog = 2,

        eStandard = eConfirmDialog,
        DLG = eConfirmDialog
    }

    /// <summary>Why a DBCollectionBase raised DBCollectionChanged.</summary>
    public enum EDBCollectionChangedReason
    {
        eAdded,
        eDeleted,
        eModified
    }

    /// <summary>Category of a DBException, from the database's native error number.</summary>
    public enum DBExceptionType
    {
        DB_GENERAL_ERROR,
        DB_BAD_DATA,
        DB_CANNOT_PERFORM,
        DB_NOT_ACCESSIBLE
    }

    /// <summary>Comparison offered by a DBSearchComparator.</summary>
    public enum DBComparatorType
    {
        LessThan,
        EqualTo,
        GreaterThan,
        Exactly,
        SimilarTo,
        Before,
        After
    }

    /// <summary>Kind of data file a DBFileMapping names.</summary>
    public enum EMMFileType
    {
        eHpf,
        eAvi,
        eMpg,
        eWav
    }

    /// <summary>Sensor type codes of the sensors' firmware (31: no sensor).</summary>
    public enum SensorTypeFXP
    {
        TrignoIMUSensor = 11,
        TrignoAvantiSensor = 14,
        InvalidSensor = 31
    }

    /// <summary>Where a snap-in is offered in the user interface.</summary>
    public enum DisplayLocation
    {
        InterfaceDataFlowFilters
    }

    /// <summary>Kind of signal a sensor snap-in gives.</summary>
    public enum SensorSnapInType
    {
        EMG
    }

    /// <summary>How bar plots draw their bars.</summary>
    public enum EBarPlotStyle
    {
        ShadedClearBaseline,
        ShadedClearFilled,
        SolidClearBaseline
    }
}
