namespace Jalvador.CommunicationsLibrary {
/// <summary>
/// Control character codes stored as ushort, so a member casts straight to char.
/// </summary>
public enum ASCII : ushort
{
  NUL = 0, SOH = 1, STX = 2, ETX = 3, EOT = 4, ENQ = 5, ACK = 6,
  BEL = 7, BS = 8, HT = 9, TAB = 9, LF = 10, VT = 11, FF = 12,
  CR = 13, SO = 14, SI = 15, DLE = 16, DC1 = 17, DC2 = 18,
  DC3 = 19, DC4 = 20, NAK = 21, SYN = 22, ETB = 23, CAN = 24, 
  EM = 25, SUB = 26, ESC = 27, FS = 28, GS = 29, RS = 30,
  /// <summary>
  /// XON and XOFF match DC1 and DC3; the aliases match SOH and STX, so a switch on this enum cannot
  /// hold both names as separate cases.
  /// </summary>
  US = 31, XON = 17, XOFF = 19, XON_ALIAS = 1, XOFF_ALIAS = 2, 
  SPACE = 32, DEL = 127
};
} // namespace Jalvador.CommunicationsLibrary
