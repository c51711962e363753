/// <summary>
/// Declares enums for connection state, target server, log verbosity and encryption mode, plus byte
/// keys for encryption parameter entries.
/// </summary>
public enum ConnectionState
{
    Disconnected = 0,

    Connecting = 1,

    Connected = 2,

    Disconnecting = 3,

    InitializingApplication = 4
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

public enum PhotonLogLevel
{
    ErrorsOnly,

    Informational,

    Full
}

public enum EncryptionMode
{
    PayloadEncryption = 0,

    DatagramEncryption = 10,
}

public static class EncryptionDataParameters
{
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}
