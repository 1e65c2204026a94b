using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
/*
 * COFF File Header (Object Only)
 * File Header
 *      F_LSYMS - symbols are trimmed
 *      F_LINENO - line numbers are trimmed
 *	    F_RELFLG - relocation info is trimmed from the file
 *	    F_EXEC - the file is executable (no unresolved external references)
 *	    F_LNO - line numbers were stripped from the file
 *	    F_LSYMS - local symbols were stripped from the file
 *	    F_MINMAL - this is a minimal object file (“.m”) output of fextract
 *	    F_UPDATE - this is a fully bound update file, output of fupdate
 * Optional File Header
 * Section Headers (one for each section)
 * Raw Data for Sections
 * Relocation Information
 * Line Numbers
 * Symbol Table
 * String Table (Not available in COFF version 0)
 * 
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Reading in COFF files
    /// 
    /// TMS32 COFF File Format:
    ///      https://processors.wiki.ti.com/index.php/TMS320_Optimizing_C_Compiler_v4.x_Chapter_12:_Common_Object_File_Format#Section_Flags
    /// 
    /// TMS32 COFF To Text:
    ///     http://www.ti.com/lit/zip/sprc121
    /// 
    /// MIPS Object File Format:
    ///     http://wiki.osdev.org/ELF_Tutorial
    /// 
    /// ELF Object File Format:
    ///     https://en.wikipedia.org/wiki/Executable_and_Linkable_Format
    ///     https://en.wikipedia.org/wiki/Relocatable_Executable_Format
    ///     https://en.wikipedia.org/wiki/XCOFF
    ///     https://github.com/llvm/llvm-project/blob/master/llvm/include/llvm/Support/ELF.h
    /// 
    /// </summary>
    class coff
    {

        /// <summary>
        /// Lists the parts of the file in the order they appear.
        /// </summary>
        private enum SectionType
        {
            header,
            optional_header,
            section_header,
            section_data,
            line_number,
            symbol_table,
            string_table,
        };
        private const uint STYP_REG = 0x0000;       /* regular section (allocated, relocated, loaded) */
        private const uint STYP_DSECT = 0x0001;     /* dummy section (not allocated, relocated, not loaded) */
        private const uint STYP_NOLOAD = 0x0002;    /* noload section (allocated, relocated, not loaded) */
        private const uint STYP_GROUP = 0x0004;     /* grouped section (formed from input sections) */
        private const uint STYP_COPY = 0x0010;      /* copy section (should not be used) */
        private const uint STYP_TEXT = 0x0020;      /* section contains executable code */
        private const uint STYP_DATA = 0x0040;      /* section contains initialized data */
        private const uint STYP_BSS = 0x0080;       /* section contains unitialized data */
        private const uint STYP_ALIGN = 0x0F00;     /* align flags: If the section type flag is set to the align value of n, the section must be aligned on an 2**(F-1) byte boundary. */
        private const uint STYP_BLOCK = 0x1000;     /* starting address needs to be on a page boundary */
        private const uint F_RELFLG = 0x0001;       /* (F_RELFLG) - relocation info is trimmed from the file */
        private const uint F_EXEC = 0x0002;         /* (F_EXEC) - the file is executable (no unresolved external references) */
        private const uint F_LNNO = 0x0004;         /* (F_LNNO) - line numbers were stripped from the file */
        private const uint F_LSYMS = 0x0008;        /* (F_LSYMS) - local symbols were stripped from the file */
        private const uint F_VERS = 0x0010;         /* HardwareVersion 1 (vs 0) software for executable files (output of lnkarm) */
        private const uint F_LITTLE = 0x0100;       /* This file was linked for a little endian target (little endian can be assumed for both endians). */

        private FileHeader fileHeader;
        private OptionalFileHeader optionalFileHeader;
        private List<Section> section;
        private HardwareInterface port;

        private class OptionalFileHeader
        {
            private HardwareInterface port;

            private Data data;

            // TMS magic number	264
            // MIPS and ARM magic number	267
            private enum MagicNumber
            {
                TMS = 264,
                MIPS_or_ARM11 = 267
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private struct Data
            {
                public ushort magicNumber;
                public ushort versionStamp;
                public uint sizeOf_text;
                public uint sizeOf_data;
                public uint sizeOf_bss;
                public uint textAddress;
                public uint entryPoint;
                public uint dataAddress;
            };

            public int versionStamp
            {
                get { return data.versionStamp; }
            }

            public OptionalFileHeader(HardwareInterface port)
            {
                this.port = port;
            }

            public bool Read(FileHeader fileHeader, BinaryReader br)
            {
                // Reads the size the file header gives, not the struct size, so a longer optional
                // header is still consumed fully and the section headers start in the right place.
                byte[] readBuffer = br.ReadBytes(fileHeader.sizeofOptionalHeader);

                GCHandle pinnedPacket = GCHandle.Alloc(readBuffer, GCHandleType.Pinned);
                // The header is copied byte for byte into the packed struct, so field order and
                // widths must match the file layout exactly. The handle is freed right after the
                // copy.
                data = (Data)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(Data));
                pinnedPacket.Free();

                // The optional header's magic number must agree with the target named in the file
                // header; a mismatch stops the read.
                switch(data.magicNumber)
                {
                    case (ushort)MagicNumber.TMS:
                        if (!fileHeader.isTMS)
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    string.Format(
                                        Properties.Resources.ErrOptionFileHeaderIsTMSButFileHeaderIsNot,
                                        data.magicNumber)));

                            return false;
                        }
                        break;

                    // One optional-header value serves both the MIPS and ARM11 file headers.
                    case (ushort)MagicNumber.MIPS_or_ARM11:
                        if (!fileHeader.isMIPS && !fileHeader.isARM11)
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    string.Format(
                                        Properties.Resources.ErrOptionFileHeaderIsMIPSOrARM11ButFileHeaderIsNot,
                                        data.magicNumber)));

                            return false;
                        }
                        break;

                    default:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.message,
                                string.Format(
                                    Properties.Resources.ErrInvalidMagicNumber_0_,
                                    data.magicNumber)));

                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// One section header plus, for loadable sections, its raw bytes, byte-swapped per word for
        /// TMS targets.
        /// </summary>
        private class Section
        {
            private class SectionHeader
            {
                private HardwareInterface port;

                private Data data;

                public bool hasData
                {
                    get
                    {
                        // Only text or data sections with a nonzero size are loaded; BSS, dummy
                        // and noload sections, and empty sections, are skipped.
                        return 0 != (data.flags & (STYP_TEXT | STYP_DATA))
                            && 0 != dataSize;
                    }
                }

                public uint dataSize
                {
                    get { return data.sizeOfSection; }
                }

                public byte[] sectionName
                {
                    get { return data.sectionName; }
                }

                public uint physicalAddress
                {
                    get { return data.physicalAddress; }
                }

                public uint rawDataPointer
                {
                    get { return data.rawDataFilePointer; }
                }

                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                private struct Data
                {
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    public byte[] sectionName; /* This is the section names padded with trailing blanks (unless the section name is exactly 8 characters long). This string is not null-terminated. Names longer than 8 characters (including the name of a grouped section) are not allowed. */

                    public uint physicalAddress; /* Holds the physical (load-time) address of the first byte of the section. See Section 12.12.3 for physical address determination. */
                    public uint virtualAddress; /* Holds the virtual (run-time) address of the first byte of the section. This value normally equals the physical address. However the loader may change the virtual address of a relocatable section (type F_RELFLG in the FileHeader) before program execution. */
                    public uint sizeOfSection;
                    public uint rawDataFilePointer; /* This number is the file pointer; that is, the number of bytes from the beginning of the file to the first data entry for this section. The link editor does not use this value to build the output file. This field contains the value 0 if the section has no data (containing only relocation information). */
                    public uint relocationDataFilePointer; /* The value is the file pointer to the first relocation entry for this section. This field contains 0, if there are no relocation entries. */
                    public uint lineNumberFilePointer; /* This number is the file pointer to the first line number entry for this section. This field contains the value 0, if there are no relocation entries. */
                    public ushort relocationEntries;
                    public ushort lineNumberEntries;
                    public ushort flags;
                    public byte reserved; /* This codes the .TI_align pragma. */
                    public byte memoryPage;
                }

                public SectionHeader(HardwareInterface port)
                {
                    this.port = port;
                }

                public bool Read(FileHeader fileHeader, BinaryReader br)
                {
                    // Section headers have a fixed size given by the packed struct, 8 + 6*4 + 3*2
                    // + 2 = 40 bytes.
                    byte[] readBuffer = br.ReadBytes(Marshal.SizeOf(typeof(Data)));

                    GCHandle pinnedPacket = GCHandle.Alloc(readBuffer, GCHandleType.Pinned);
                    data = (Data)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(Data));
                    pinnedPacket.Free();

                    return true;
                }
            }

            private HardwareInterface port;
            private SectionHeader header;

            public byte[] data
            {
                get;
                private set;
            }

            public bool hasData
            {
                get { return null != data; }
            }

            public uint dataSize
            {
                get { return header.dataSize; }
            }

            public string name
            {
                get;
                private set;
            }

            public uint physicalAddress
            {
                get { return header.physicalAddress; }
            }

            public Section(HardwareInterface port)
            {
                this.port = port;
            }

            public bool Read(FileHeader fileHeader, BinaryReader br)
            {
                header = new SectionHeader(port);
                if (!header.Read(fileHeader, br))
                {
                    return false;
                }

                var tempName = CommunicationsPort.GetEncoding().GetString(header.sectionName);
                // Names shorter than 8 characters are padded with blanks and carry no terminator,
                // so the padding is trimmed off.
                name = tempName.Trim(new char[] { '\0', ' ', '\t' });

                if (header.hasData)
                {
                    // The raw data lies elsewhere in the file, so the reader's position is saved
                    // and restored; the next section header is read from just after this one.
                    var sv = br.BaseStream.Position;
                    br.BaseStream.Seek(header.rawDataPointer, SeekOrigin.Begin);
                    // TMS files count section size in 32-bit words, so the byte count read is four
                    // times the size field; other targets count bytes.
                    data = br.ReadBytes((int)header.dataSize * (fileHeader.isTMS ? 4 : 1));
                    br.BaseStream.Seek(sv, SeekOrigin.Begin);

                    if (fileHeader.isTMS)
                    {
                        // Reverses each 4-byte group, e.g. bytes 11 22 33 44 become 44 33 22 11. A
                        // byte count that isn't a multiple of 4 would index past the end here.
                        for (long i = 0; i < data.Count(); i += 4)
                        {
                            var temp = data[i + 0];
                            data[i + 0] = data[i + 3];
                            data[i + 3] = temp;

                            temp = data[i + 1];
                            data[i + 1] = data[i + 2];
                            data[i + 2] = temp;
                        }
                    }
                }
                return true;
            }
        }

        private class FileHeader
        {
            private HardwareInterface port;

            private Data data;

            public int numberOfSections
            {
                get { return data.sectionHeaders; }
            }

            public int sizeofOptionalHeader
            {
                get { return data.sizeOfOptionalHeader; }
            }

            public bool isMIPS
            {
                get { return (ushort)MagicNumber.MIPS == data.magicNumber; }
            }

            public bool isTMS
            {
                get { return (ushort)MagicNumber.TMS == data.magicNumber; }
            }

            public bool isARM11
            {
                get { return (ushort)MagicNumber.ARM11 == data.magicNumber; }
            }

            /// <summary>
            /// These are file-header target IDs, a different set of values from the optional-header
            /// magic numbers.
            /// </summary>
            private enum MagicNumber
            {
                TMS = 0x93,
                MIPS = 0x166,
                ARM11 = 0xA00
            };

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private struct Data
            {
                public ushort magicNumber;				/* magic number (target ID); */
                public ushort sectionHeaders;			/* number of section headers; */
                public uint timeDate;					/* time and date stamp; */
                public uint symbolTableFilePointer;		/* file ptr. to object file symbol table; */
                public uint smbolTableEntries;			/* number of entries in symbol table; */
                public ushort sizeOfOptionalHeader;		/* size of optional file header; */
                public ushort flags;					/* flags; */
            };

            public FileHeader(HardwareInterface port)
            {
                this.port = port;
            }

            public bool Read(BinaryReader br)
            {
                // The file header is read from offset 0 as a fixed 20-byte packed struct
                // (2+2+4+4+4+2+2).
                byte[] readBuffer = br.ReadBytes(Marshal.SizeOf(typeof(Data)));

                GCHandle pinnedPacket = GCHandle.Alloc(readBuffer, GCHandleType.Pinned);
                data = (Data)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(Data));
                pinnedPacket.Free();

                switch (data.magicNumber)
                {
                    case ((ushort)MagicNumber.TMS):
                    case ((ushort)MagicNumber.MIPS):
                    case ((ushort)MagicNumber.ARM11):
                        return true;

                    default:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.message,
                                string.Format(
                                    Properties.Resources.ErrInvalidMagicNumber_0_,
                                    data.magicNumber)));

                        return false;
                }
            }
        }

        public int sections
        {
            get { return section.Count; }
        }

        public uint sectionSize(int i)
        {
            return section[i].dataSize;
        }

        public uint sectionAddress(int i)
        {
            return section[i].physicalAddress;
        }

        public byte[] sectionData(int i)
        {
            return section[i].data;
        }

        public string sectionName(int i)
        {
            return section[i].name;
        }

        public bool isTMS
        {
            get { return fileHeader.isTMS; }
        }

        public bool isMIPS
        {
            get { return fileHeader.isMIPS; }
        }

        public bool isARM11
        {
            get { return fileHeader.isARM11; }
        }

        public int versionStamp
        {
            // Returns -1 when the file has no optional header, so callers can tell "no version"
            // from version 0.
            get { return (optionalFileHeader != null) ? optionalFileHeader.versionStamp : -1; }
        }

        public coff(HardwareInterface port)
        {
            this.port = port;
        }

        public bool Read(string coffFile)
        {
            FileStream fs;
            BinaryReader br;

            try
            {
                fs = new FileStream(coffFile, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
            }
            catch(Exception e)
            {
                port.RaiseJalvadorEvent(
                    this,
                    new JalvadorEventArgs(
                        JalvadorEventArgs.JalvadorEventType_t.message,
                        e.Message));
                return false;
            }
            bool result = false;

            fileHeader = new FileHeader(port);
            if (fileHeader.Read(br))
            {
                bool readOk = true;

                // The optional header is skipped when its size is zero; it must be read before the
                // section headers that follow it.
                if (fileHeader.sizeofOptionalHeader > 0)
                {
                    optionalFileHeader = new OptionalFileHeader(port);
                    readOk = optionalFileHeader.Read(fileHeader, br);
                }

                if (readOk)
                {
                    section = new List<Section>();

                    for (int i = 0; i < fileHeader.numberOfSections; ++i)
                    {
                        var tempSection = new Section(port);

                        // A failed section read stops the loop, and the result is false even if
                        // earlier sections were fine.
                        if (!tempSection.Read(fileHeader, br))
                        {
                            readOk = false;
                            break;
                        }

                        // Sections without loadable data are dropped, so section indexes used by
                        // callers count loadable sections only.
                        if (tempSection.hasData)
                        {
                            section.Add(tempSection);
                        }
                    }

                    result = readOk;
                }
            }

            // Closing the reader also closes the file stream. Any exception thrown while parsing
            // skips this close.
            br.Close();
            return result;
        }
    }
}
