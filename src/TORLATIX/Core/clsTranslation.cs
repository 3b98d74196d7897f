using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TORLATIX.Core
{
    public enum enmLanguages
    {
        English,
        German
    }

    /// <summary>
    /// Gives forms the texts of a language. The texts of an application lie in
    /// folder\application.language.txt, UTF-8, one "control name=text" per line; the form's own
    /// name stands for its title. Controls that the file does not name keep their text, and a
    /// language with no file leaves the designer's English.
    /// </summary>
    public class clsTranslation
    {
        private string m_folder;
        private string m_application;
        private Dictionary<string, string> m_texts = new Dictionary<string, string>();

        public clsTranslation(string folder, string application)
        {
            m_folder = folder;
            m_application = application;
        }

        /// <summary>
        /// The language of a name from the argument string: a country and language such as
        /// SUISSE_GE carries it after the last '_'; GE is German, all else English.
        /// </summary>
        public enmLanguages WinCanName2EnmLanguages(string name)
        {
            string code = name.ToUpperInvariant();
            code = code.Substring(code.LastIndexOf('_') + 1);
            return code == "GE" ? enmLanguages.German : enmLanguages.English;
        }

        public void SetCurrentLanguage(enmLanguages language)
        {
            m_texts.Clear();
            string file = Path.Combine(m_folder, m_application + "." + language.ToString() + ".txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int separator = line.IndexOf('=');
                if (separator > 0) m_texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
            }
        }

        /// <summary>
        /// Sets the text of the control and of every control inside it.
        /// </summary>
        public void Translate(Control control)
        {
            string text;
            if (m_texts.TryGetValue(control.Name, out text)) control.Text = text;
            foreach (Control child in control.Controls)
            {
                Translate(child);
            }
        }
    }
}
