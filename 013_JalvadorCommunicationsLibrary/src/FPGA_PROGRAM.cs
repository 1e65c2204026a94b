/*
 * Lists the FPGA images the controller reports and selects one to program. ExecuteEnumImages sends
 * "FPGA_PROGRAM(-1)", splits the multi-line reply at carriage returns and parses each line into an
 * FPGAImage_t. ExecuteProgram sends the chosen number back as "FPGA_PROGRAM(n)". Lines that do not
 * parse are skipped, so the method can return true with an empty list; it returns false only when
 * the command itself fails.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.CommunicationsLibrary
{
    public class FPGA_PROGRAM : Command
    {
        public class FPGAImage_t
        {
            public int Program { get; set; }        // Image program number, beginning at zero
            public int ImageID { get; set; }        // Image ID
            public int Version { get; set; }        // Version ID
            public string Description { get; set; } // Descriptive text
        }

        #region Methods
        public static bool ExecuteEnumImages(CommandQueue commandQueue, out IEnumerable<FPGAImage_t> availableImages, ICommunicationsContext context)
        {
            var images = new List<FPGAImage_t>();
            availableImages = null;
            string result = string.Empty;
            if (!Command.Execute(commandQueue, "FPGA_PROGRAM(-1)", out result, context))
                return false;

            // This system variable generates multi-line output, where each line represents an image. Example:
            // 0:0(100) ENETENC ENET:
            // 1:0(101) DIGVID: HDMI / DVID video output
            string[] lines = result.Split(new char[] { '\r' });
            // Splitting only on '\r' leaves a '\n' at the start of each later line when replies
            // end in CRLF; the Trim on the program number text removes it before parsing.
            foreach (string line1 in lines)
            {
                string line = line1;
                FPGAImage_t image = new FPGAImage_t();
                int colonIndex = line.IndexOf(':');
                // A colon at index 0 or no colon at all means there is no program number, so the
                // line is ignored.
                if (colonIndex > 0)
                {
                    string programStr = line.Substring(0, colonIndex).Trim();
                    int program = 0;
                    if (int.TryParse(programStr, out program))
                    {
                        image.Program = program;
                        // Now parse image ID and version components
                        line = line.Substring(colonIndex);
                        // Both brackets are searched after the first colon, and the cut keeps the
                        // colon itself.
                        int openPos = line.IndexOf('(');
                        int closePos = line.IndexOf(')');
                        // The version part is only read when a ')' follows the '('; otherwise the
                        // line is dropped.
                        if (closePos > openPos && closePos >= 0)
                        {
                            string versionPart = line.Substring(openPos + 1, closePos - openPos - 1).Trim();
                            int version_int;
                            try
                            {
                                // The bracketed text is hex, with the high byte as image ID and
                                // the low byte as version: "101" is 0x101, giving ImageID 1 and
                                // Version 1.
                                version_int = Convert.ToInt32(versionPart, 16);
                                int version = version_int & 0x00FF;
                                int imageID = (version_int >> 8) & 0x00FF;
                                image.ImageID = imageID;
                                image.Version = version;
                            }
                            catch (Exception)
                            {
                                // A version that is not valid hex skips this line only; the
                                // remaining lines are still parsed.
                                continue;
                            }
                            line = line.Substring(closePos + 1);    // Remainder is descriptive text
                            image.Description = line.Trim();
                            images.Add(image);
                        }
                    }
                }
            }
            availableImages = images;
            return true;
        }

        public static bool ExecuteProgram(CommandQueue commandQueue, int variant, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("FPGA_PROGRAM({0})", variant), context);
        }
        #endregion
    }
}
