// Stand-in for Word's object model (Microsoft.Office.Interop.Word), only as far as an open mail's
// WordEditor shows the selected text. Word can't be had here.
namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public Application Application = new Application();
    }

    public class Application
    {
        public Selection Selection = new Selection();
    }

    public class Selection
    {
        public string Text = "";
    }
}
