/*
 * Holds a list of named Part templates, loaded from MasterTemplates.sqt through FileSystem and
 * shown by name in the given ListBox. add stores a clone under a unique name, rewrites the whole
 * file and refreshes the list. copyToPart copies one template's functions into another part, and
 * getParameterForID lets loaded parts resolve parameter IDs, since loadFromFile passes the library
 * itself to setParamReferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DemoEditor {
    public class TemplateLibrary {

        private static string filename = "MasterTemplates.sqt";
        private Form1 owner;
        private List<Part> templates = new List<Part>();
        private List<Function> fctLibrary;
        private ListBox myListBox;

        public TemplateLibrary(Form1 owner, List<Function> fctLibrary, ListBox lb) {
            this.owner = owner;
            this.fctLibrary = fctLibrary;
            myListBox = lb;
        }

        public void loadFromFile() {
            Stream str = FileSystem.getStreamForFilename(filename);
            if (str != null) {
                BinaryReader r = new BinaryReader(str);
                int templateCount = r.ReadInt32();
                // Format: an Int32 count followed by that many parts, each read by
                // Part.loadFromFile; loaded templates are appended to any already held.
                for (int i = 0 ; i < templateCount ; i++) {
                    Part new_part = new Part("", 0F , 0F);
                    new_part.loadFromFile(r, fctLibrary);
                    templates.Add(new_part);
                }
                r.Close();
                str.Close();
                // References are resolved only after every part is read, so an ID pointing into a
                // later template can still be found through getParameterForID.
                foreach (Part p in templates) {
                    p.setParamReferences(this);
                }
                updateList();
            }

        }

        private void saveToFile() {
            // FileMode.Create truncates, so each save rewrites the whole library next to the
            // executable.
            FileStream str = new FileStream(Path.Combine(Application.StartupPath, filename), FileMode.Create);
            BinaryWriter w = new BinaryWriter(str);
            w.Write(templates.Count);

            // write generate all IDs before any save operation takes place
            // because the part could be referenced in itself
            foreach (Part p in templates) {
                p.generateIDs();
            }
            foreach (Part p in templates) {
                p.saveToFile(w);
            }

            w.Close();
            str.Close();
        }

        public void add(Part p) {
            // test if this name already exists
            foreach (Part tp in templates) {
                // Exact, case-sensitive comparison; a duplicate is refused with a message and
                // nothing is saved.
                if (tp.Name == p.Name) { // a template with this name already exists
                    MessageBox.Show("A template with this name already exists.\r\nPlease rename the part before adding it\r\nto the template library.");
                    return;
                }
            }
            templates.Add(p.clone());
            saveToFile();
            updateList();
        }

        private void updateList() {
            myListBox.Items.Clear();
            foreach (Part p in templates) {
                myListBox.Items.Add(p.Name);
            }
        }

        public int count() {
            return templates.Count;
        }

        public void copyToPart(Part destination, int index) {
            Dictionary<Parameter, Parameter> oldParam2newParam = new Dictionary<Parameter, Parameter>();
            List<Function> newFunctions = new List<Function>();
            foreach (Function f in templates[index].Functions) {
                // All clones share one map from original to cloned parameters; translation waits
                // until every function is cloned so references between the template's functions
                // all find their new targets. index must lie in 0..count()-1.
                Function newFunction = f.clone(oldParam2newParam);
                newFunctions.Add(newFunction);
                destination.addFunction(newFunction);
            }

            foreach (Function f in destination.Functions) {
                // Functions already in destination keep their references untouched.
                if (newFunctions.Contains(f)) {
                    f.translateReferences(oldParam2newParam);
                }
            }
        }

        public Parameter getParameterForID(int id) {
            // Negative IDs resolve to nothing; otherwise the first template that knows the ID
            // wins.
            if (id < 0) {
                return null;
            }
            foreach (Part p in templates) {
                Parameter param = p.getParameterForID(id);
                if (param != null) {
                    return param;
                }
            }
            return null;
        }

    }
}
