/*
 * Gives the partial BTBCOLItemCtxMenu class a field for a ThisAddIn reference.
 */
namespace AlriLin
{
    public partial class BTBCOLItemCtxMenu
    {
        private ThisAddIn m_thisAddinRef;
    }
}
