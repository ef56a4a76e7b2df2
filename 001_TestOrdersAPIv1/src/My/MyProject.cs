namespace TestOrdersAPIv1.My;

/// <summary>
/// Visual Basic's My.Forms in its smallest C# form: the default instance of FrmMain, made anew once
/// it is disposed.
/// </summary>
internal static class MyProject
{
    internal static class Forms
    {
        private static FrmMain _FrmMain;

        public static FrmMain FrmMain
        {
            get
            {
                if (_FrmMain == null || _FrmMain.IsDisposed)
                {
                    _FrmMain = new FrmMain();
                }
                return _FrmMain;
            }
        }
    }
}
