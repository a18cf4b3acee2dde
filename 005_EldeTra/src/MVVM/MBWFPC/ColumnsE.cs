namespace EldeTra.MVVM.MBWFPC
{
    /// <summary>
    /// Record index of each column of the controller's profiler table, as shown in edit and
    /// running mode; READONLY is the read-only example column.
    /// </summary>
    public enum ColumnsE
    {
        Start = 1,
        DurationInHours = 2,
        DurationInMin = 3,
        DurationInSec = 4,
        Status = 5,
        StatusString = 6,
        Flow = 7,
        Pressure = 8,
        READONLY = 9
    }
}
