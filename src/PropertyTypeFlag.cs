/// <summary>
/// Bit flags; GameAndActor is Game and Actor combined (0x01 | 0x02).
/// </summary>
[System.Flags]
public enum PropertyTypeFlag : byte
{
       None = 0x00,
       Game = 0x01,
       Actor = 0x02,
       GameAndActor = 0x03
}
