using System;
using System.IO;

namespace Jalvador.Common
{


    /// <summary>
    /// The file path class provides a convenient way of working with file and directory paths. 
    /// </summary>
    /// <remarks>
    /// NOTE: Whenever a directory name is passed in, it should NOT include a trailing slash.
    /// </remarks>
    public class FilePath
    {
        /// <summary>
        /// Holds a path as three parts: the directory without a trailing backslash, the name
        /// without extension, and the extension without its dot.
        /// </summary>
        protected string _directory;
        protected string _fileName;
        protected string _extension;


        public FilePath()
            :
            this("", "", "")
        { }



        public FilePath(string path)
        {
            SetPath(path);
        }


        public FilePath(string directory, string fileName, string extension)
        {
            SetPath(directory, fileName, extension);
        }


        /// <summary>
        /// The strings are immutable, so sharing them with the source is enough.
        /// </summary>
        public FilePath(FilePath fp)
        {
            _directory = fp._directory;
            _fileName = fp._fileName;
            _extension = fp._extension;
        }


        /// <summary>
        /// Splits at the last directory separator and the last dot. "\dir\file.txt" gives "\dir", "file" and
        /// "txt". If the last dot comes before the last backslash, _extension keeps its previous
        /// value, which is null on a new instance.
        /// </summary>
        protected void SetPath(string newPath)
        {
            int dotIndex = newPath.LastIndexOf('.');
            int slashIndex = newPath.LastIndexOf(Path.DirectorySeparatorChar);

            if (slashIndex > -1)
            {
                string thePath = newPath;
                if (dotIndex > slashIndex)
                {
                    _extension = thePath.Substring(dotIndex + 1);
                    thePath = newPath.Substring(0, dotIndex);
                }

                _fileName = thePath.Substring(slashIndex + 1);
                _directory = thePath.Substring(0, slashIndex);
            }
            else
            {
                // With no backslash the whole string is a file name. A string with neither a
                // backslash nor a dot sets all three parts to empty.
                _directory = "";
                if (dotIndex >= 0)
                {
                    _fileName = newPath.Substring(0, dotIndex);
                    _extension = newPath.Substring(dotIndex + 1);
                }
                else
                {
                    _fileName = "";
                    _extension = "";
                }
            }
        }


        /* -------------------------------------------------------------------
          NOTE: It is assumed that the given path does NOT have a trailing directory 
                separator (slash).
         */
        public void SetPath(string directory, string fileName, string extension)
        {
            _directory = directory;
            _fileName = fileName;
            _extension = extension;
        }


        protected string GetPath()
        {
            // The separator and the dot are always added, so an empty extension gives "\d\f." and
            // an empty directory gives a leading backslash.
            return _directory + "\\" + _fileName + "." + _extension;
        }


        /* ------
          Returns the full path in the form "c:\mydir\myfile.txt"
         */
        public string path
        {
            get { return GetPath(); }
            set { SetPath(value); }
        }


        /* ------
          Returns the full path in the form "c:\mydir\myfile" - no extension
         */
        public string pathNoExtension
        {
            get { return _directory + "\\" + _fileName; }
        }


        /* ------
          Returns the directory only - no trailing slash.
         */
        public string directory
        {
            get { return _directory; }
            // use this rather than member variable access since there is validation
            set { SetDirectory(value); }
        }

        public string directoryName
        {
            get
            {
                string dirName;
                // Last segment only: "\a\b" gives "b". With no backslash the whole directory is
                // returned.
                int index = _directory.LastIndexOf('\\');
                if (index >= 0) {
                    dirName = _directory.Substring(index + 1);
                } else {
                    dirName = _directory;
                }

                return dirName;
            }
        }
        
        public string parentDirectory
        {
            get { return GetParent(); }
        }


        private string GetParent()
        {
            string parent = "";

            int slashIndex = _directory.LastIndexOf('\\');
            // Index 0 is excluded, so "\Flash" has parent "" rather than "\".
            if (slashIndex > 0)
            {
                parent = _directory.Substring(0, slashIndex);
            }

            return parent;
        }


        /* ------
          Returns the file name only - no extension
         */
        public string fileName
        {
            get { return _fileName; }
            set { SetFileName(value, true); }
        }


        /* ------
          Returns the file extension only - no dot
         */
        public string extension
        {
            get { return _extension; }
            set { SetExtension(value); }
        }


        public string fileNameWithExtension
        {
            get
            {
                string result = _fileName;
                if (_extension != "") {
                    result = result + "." + _extension;
                }

                return result;
            }
        }

        /* ------
          Returns true if it looks like the path makes sense.
          Right now, just check that the directory and filename are there.
          Not looking to see if they are bogus, etc.  (Use FileExists or DirectoryExists for that.)
         */
        public bool IsValid()
        {
            return IsValid(true);
        }

        public bool IsValid(bool needsExtension)
        {
            // A null extension fails even when no extension is needed. An empty extension passes
            // only when needsExtension is false.
            bool result = !String.IsNullOrEmpty(_directory) && !String.IsNullOrEmpty(_fileName);

            if (result == false) { }
            else if (_extension == null)
            {
                result = false;
            }
            else if (needsExtension && (result && _extension == ""))
            {
                result = false;
            }

            return result;
        }


        /// <summary>
        /// One trailing backslash is dropped: "\a\" becomes "\a". Null, "", "\" and "\a\\" are
        /// rejected, and _directory is left unchanged.
        /// </summary>
        protected bool SetDirectory(string newDirectory)
        {
            bool result = false;

            /* -----
              Do not Trim() the slashes off since that could make an invalid directory look
              valid, e.g. input "\\something\directory\\" ==> "\\something\directory" is valid but
              that really should be flagged as an error.
             */
            if ((newDirectory != null) && (newDirectory != ""))
            {
                string newDir = newDirectory;
                int numChars = newDir.Length;

                if (newDir[numChars - 1] == '\\')
                {
                    newDir = newDir.Substring(0, numChars - 1);
                }

                if ((newDir.Length > 0) && (newDir[newDir.Length - 1] != '\\'))
                {
                    _directory = newDir;
                    result = true;
                }
            }

            return result;
        }


        public bool SetFileName(string newName)
        {
            return SetFileName(newName, true);
        }


        /// <summary>
        /// Any backslash rejects the name and changes nothing. The last dot splits it: "a.b.c"
        /// gives name "a.b" and extension "c".
        /// </summary>
        public bool SetFileName(string newName, bool clearExtensionIfNotSpecified)
        {
            bool result = false;

            /* -----
              If there's a slash, we can't accept this thing. Maybe the user passed in something
              like SURFPC.INI and we can only have a filename.
             */
            if (newName.IndexOf('\\') < 0)
            {
                int dotIndex = newName.LastIndexOf('.');
                if (dotIndex < 0)
                {
                    _fileName = newName;
                    if (clearExtensionIfNotSpecified)
                        _extension = "";
                }
                else
                {
                    _fileName = newName.Substring(0, dotIndex);
                    _extension = newName.Substring(dotIndex + 1);
                }

                result = true;
            }

            return result;
        }


        protected bool SetExtension(string ext)
        {
            bool result = false;

            if (ext.IndexOf('\\') < 0)
            {
                _extension = ext;
                result = true;
            }

            return result;
        }


        /* ------
          Just to make life easier, this will trim off any trailing slason in the original
          directory as well as the "test" it passes in - and then append the two together.
         */
        public void AppendToDirectory(string extra)
        {
            // Backslashes are trimmed from both ends of extra: "\a" plus "\b\" gives "\a\b".
            string testStr = extra.Trim(new char[] { '\\' });
            _directory = _directory + "\\" + testStr;
        }


        public void AppendFileToDirectory()
        {
            AppendFileToDirectory(true);
        }


        /// <summary>
        /// The name and extension become the last directory segment: "\a" with "b" and "c" gives
        /// "\a\b.c", with the name and extension emptied.
        /// </summary>
        public void AppendFileToDirectory(bool includeExtension)
        {
            if (!String.IsNullOrEmpty(_fileName))
            {
                _directory = _directory + "\\" + _fileName;
                _fileName = "";

                if (includeExtension && !String.IsNullOrEmpty(_extension))
                {
                    _directory += ("." + _extension);
                    _extension = "";
                }
            }
        }


        public bool GoToParentDirectory()
        {
            bool result = false;

            int slashIndex = _directory.LastIndexOf('\\');
            // Same index rule as GetParent. At the root or with no backslash nothing changes, and
            // the result is false.
            if (slashIndex > 0)
            {
                _directory = _directory.Substring(0, slashIndex);
                result = true;
            }

            return result;
        }


        public bool IsEmpty()
        {
            // A null part does not count as empty.
            bool isEmpty = (_directory == "") && (_fileName == "") && (_extension == "");

            return isEmpty;
        }


        public void Empty()
        {
            _directory = "";
            _fileName = "";
            _extension = "";
        }


        /* -------------------------------------------------------------------
          Checks to see if this file exists - often, a FilePath object will not contain
          the name of an existing file (since it was used to be set to the file to create).
         */
        public bool FileExists()
        {
            // Uses GetPath, so an empty extension checks a name ending in a dot.
            string thePath = GetPath();
            return File.Exists(thePath);
        }


        public bool DirectoryExists()
        {
            return Directory.Exists(_directory);
        }

    } /* ----- End of FilePath class ----- */
} /* ----- End of Jalvador namespace ----- */
