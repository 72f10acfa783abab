namespace Workstation_Integration.Const
{
  /// <summary>
  /// Error codes the host and the editors share.
  /// </summary>
  public static class WSGeneralExceptions
  {
    public const int WS_ERR_FILE_TOO_LARGE = -2147440605;
  }
}
