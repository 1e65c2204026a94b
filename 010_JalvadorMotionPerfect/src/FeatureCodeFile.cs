/*
 * Stores feature codes in an INI-style file with one section per controller security code. Within
 * a section, entries are keyed by "F" followed by the feature number. Set creates a missing
 * section, while reset and get treat a missing section as empty. ImportFile merges another file:
 * imported entries overwrite matching ones, and unknown sections are added whole.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    class FeatureCodeFile {
        private INIFile _file = new INIFile();

        public void Clear() {
            _file.Sections.Clear();
        }

        public void Read(String fileName) {
            _file.Read(fileName);
        }

        public void Write(String fileName) {
            _file.Write(fileName);
        }


        private static String GetFeatureID(int featureNumber) {
            // For example, feature 7 gives the key "F7".
            return String.Format("F{0}", featureNumber);
        }

        public void SetFeatureCode(String controllerSecurityCode, int featureNumber, String featureCode) {
            if(controllerSecurityCode == null) {
                throw new ArgumentNullException("controllerSecurityCode");
            }
            if (featureCode == null) {
                throw new ArgumentNullException("featureCode");
            }

            Dictionary<String, String> section = null;
            if (_file.Sections.TryGetValue(controllerSecurityCode, out section) == false) {
                // Create new Dictionary in _file
                section = new Dictionary<String, String>();
                _file.Sections[controllerSecurityCode] = section;
            }

            String featureID = GetFeatureID(featureNumber);

            // An existing code for the same feature is overwritten.
            section[featureID] = featureCode;
        }

        public void ResetFeatureCode(String controllerSecurityCode, int featureNumber) {
            if (controllerSecurityCode == null) {
                throw new ArgumentNullException("controllerSecurityCode");
            }

            Dictionary<String, String> section;
            if (_file.Sections.TryGetValue(controllerSecurityCode, out section) == false) {
                return;
            }
            String featureID = GetFeatureID(featureNumber);
            // Removing a key that is absent does nothing.
            section.Remove(featureID);
        }

        public String GetFeatureCode(String controllerSecurityCode, int featureNumber) {
            if(controllerSecurityCode == null) {
                throw new ArgumentNullException("controllerSecurityCode");
            }

            Dictionary<String, String> section;
            if(_file.Sections.TryGetValue(controllerSecurityCode, out section) == false) {
                return null;
            }
            String featureCode = null;
            String featureKey = GetFeatureID(featureNumber);
            section.TryGetValue(featureKey, out featureCode);
            // Null when either the section or the feature entry is absent.
            return featureCode;
        }

        public void ImportFile(String fileName) {
            var file2 = new FeatureCodeFile();
            // If reading fails, the exception propagates before anything is merged.
            file2.Read(fileName);
            foreach(var section in file2._file.Sections) {
                // Try to match section
                Dictionary<String, String> matchingThisSection = null;
                if(this._file.Sections.TryGetValue(section.Key, out matchingThisSection)) {
                    // Merge key-value pairs
                    foreach(var featureItem in section.Value) {
                        matchingThisSection[featureItem.Key] = featureItem.Value;                        
                    }
                }
                else {
                    // The imported dictionary object is stored as is, not copied.
                    this._file.Sections[section.Key] = section.Value;
                }
            }
        }
    }
}
