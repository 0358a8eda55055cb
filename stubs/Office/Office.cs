// Stand-in for the Office core types (Microsoft.Office.Core): the ribbon interfaces Office hands
// the add-in and the command bars of Outlook 2007. Office can't be had here; the host plays it.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public class CommandBar
    {
        public CommandBarControls Controls = new CommandBarControls();
    }

    public class CommandBarControls : List<CommandBarControl>
    {
        /// <summary>Optional arguments come as System.Type.Missing.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control;
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
                control = new CommandBarPopup();
            else
                control = new CommandBarButton();
            // The control is always appended, and Id, Parameter, Before and Temporary are ignored;
            // Office inserts it before the position given by Before when that is set.
            base.Add(control);
            return control;
        }
    }

    public class CommandBarControl
    {
        public string Caption;
        public string Tag = "";
        public bool Enabled = true;
    }

    public class CommandBarButton : CommandBarControl
    {
        public _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls = new CommandBarControls();
    }
}
