// Stands in for the TechHub SDK's log, writing to standard error.
using System;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

public interface IDtpLog
{
    IDtpLog Error(string message);

    void Debug(Exception exception);
}

public class StandardErrorLog(string logId) : IDtpLog
{
    public IDtpLog Error(string message)
    {
        Console.Error.WriteLine($"{logId} ERROR {message}");
        return this;
    }

    public void Debug(Exception exception) => Console.Error.WriteLine($"{logId} DEBUG {exception}");
}
