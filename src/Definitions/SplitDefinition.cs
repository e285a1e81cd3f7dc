/*
 * Holds one definition text with its numeric ID, parsed from "ID;text".
 */
using Tools;

namespace Definitions {
    public class SplitDefinition {
        private readonly string definition;
        private readonly int definitionID;

        public SplitDefinition(string definition_, int definitionID_) {
            definition = definition_;
            definitionID = definitionID_;
        }

        public string getDefinition() {
            return definition;
        }

        public int getDefinitionID() {
            return definitionID;
        }

        /// <summary>
        /// "12;text" gives ID 12 and definition "text". Only the part between the first and second
        /// ';' is kept. Text with no ';' fails on split[1] before the ID is read, and a non-numeric
        /// ID makes int.Parse throw.
        /// </summary>
        public static SplitDefinition parse(string s) {
            var split = s.Split(';');

            var definition_ = split[1];
            var definitionID_ = int.Parse(split[0]);

            return new SplitDefinition(definition_, definitionID_);
        }
    }
}
