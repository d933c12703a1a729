namespace DravaTra.Service.PrintQueue;

/// <summary>How a cancel of a bridge print job ended.</summary>
public enum BridgeJobCancel
{
    /// <summary>The job left the queue before it printed.</summary>
    Cancelled,
    /// <summary>The printer is already printing it; it cannot be taken back.</summary>
    Printing,
    /// <summary>The bridge no longer holds the job (printed or cancelled meanwhile).</summary>
    Gone,
    /// <summary>The bridge could not be asked or refused.</summary>
    Failed,
}
