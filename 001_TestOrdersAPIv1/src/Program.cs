namespace TestOrdersAPIv1;

using System;
using System.Windows.Forms;

internal static class Program
{
    /// <summary>Runs the main form's default instance, as a Visual Basic application does.</summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(My.MyProject.Forms.FrmMain);
    }
}
