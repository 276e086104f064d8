// Stand-in for NModbus4 (namespace Modbus): the error a slave returns as an exception response.
namespace Modbus;

/// <summary>Thrown when a slave answers a request with a Modbus exception response.</summary>
public class SlaveException : Exception
{
    public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
        : base($"Modbus slave {slaveAddress} answered function {functionCode} with exception code {slaveExceptionCode} ({Describe(slaveExceptionCode)}).")
    {
        SlaveAddress = slaveAddress;
        FunctionCode = functionCode;
        SlaveExceptionCode = slaveExceptionCode;
    }

    public byte SlaveAddress { get; }
    public byte FunctionCode { get; }
    public byte SlaveExceptionCode { get; }

    static string Describe(byte code) => code switch
    {
        1 => "illegal function",
        2 => "illegal data address",
        3 => "illegal data value",
        4 => "slave device failure",
        5 => "acknowledge",
        6 => "slave device busy",
        _ => "unknown",
    };
}
