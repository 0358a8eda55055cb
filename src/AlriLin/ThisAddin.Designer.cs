namespace AlriLin
{
    partial class ThisAddIn
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        private Microsoft.Office.Tools.Outlook.Factory factory;
    }
}
