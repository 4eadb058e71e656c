namespace Alsatix.Networking {
    public enum SendOptions {
        All,
        Others,
        Server,
        SpecificPlayer,
        Invalid
    }

    public enum MessageReliability {
        Reliable,
        Unreliable
    }

    public enum RpcSecurity {
        ServerOnly,
        OwnerOnly,
        All,
        Unknown
    }

    public enum SyncType {
        Sync,
        NoSync
    }
}
