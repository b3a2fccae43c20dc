/*
 * Example host for the game's level-editor calls: a form whose panel shows the engine in editor
 * mode, playing the level named on the command line (e.g. Content/main.xml). F toggles the free
 * camera, moved with W, A, S and D.
 */
using System.Windows.Forms;
using Fenestro;

static class EditorHost
{
    static void Main(string[] args)
    {
        Form form = new Form { Text = "Editor host", ClientSize = new System.Drawing.Size(1280, 720) };
        Panel panel = new Panel { Dock = DockStyle.Fill };
        form.Controls.Add(panel);
        using (Engine engine = new Engine(panel.Handle, true))
        {
            engine.levelString = args[0];
            form.FormClosed += delegate { engine.Exit(); };
            form.Show();
            engine.Run();
        }
    }
}
