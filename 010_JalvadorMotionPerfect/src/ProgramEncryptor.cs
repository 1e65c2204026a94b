/*
 * Turns a plain program item into an encrypted one. The encryption service writes an encrypted
 * copy of the source file to a new item's file. The new item takes over the program's settings,
 * and the project swaps the old item for the new one. A null item is returned as is, and if no new
 * item can be created the original is returned.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public class ProgramEncryptor : IProjectItemEncryptor
  {
    public IProjectItem Encrypt( IProjectItem item, IEncryptionService srvc )
    {
      if( item != null )
      {
        if( item.Descriptor != this.InputType )
          throw new ApplicationException( string.Format( LocalResources.StringTable.StrItemOfType_0_IsNotSupported, item.Descriptor.FriendlyName ) );

        Program p = item as Program;
        if( p == null )
          throw new ApplicationException( string.Format( LocalResources.StringTable.StrItemOfType_0_IsNotSupported, item.Descriptor.FriendlyName ) );

        uint encryptionCRC = 0;
        var fileNameAndPath = item.FileNameAndPath;
        IProjectItem progOut = NativeProjectItemFactory._cidEBAS.CreateProjectItem( item.Project, item.DisplayName, item.Storage );
        if( progOut != null )
        {
          var outputFileNameAndPath = progOut.FileNameAndPath;
          srvc.Encrypt( fileNameAndPath, outputFileNameAndPath, ref encryptionCRC );
          Program ret = progOut as Program;
          ret.AutorunProcess = p.AutorunProcess;
          // The explicit cast keeps only the low 16 bits of the CRC: 0x1234ABCD is stored as
          // 0xABCD.
          ret.EncryptionCRC = (ushort)encryptionCRC;
          ret.ProcessAffinity = p.ProcessAffinity;
          ret.EncryptionGroup = srvc.EncryptionGroup;

          item.Project.RemoveItem( item, true );
          item.Project.AddItem( progOut );
          item = progOut;
        }
      }
      return item;
    }

    public IProjectItemDescriptor InputType
    {
      get { return NativeProjectItemFactory._cidBAS; }
    }
    public IProjectItemDescriptor OutputType
    {
      get { return NativeProjectItemFactory._cidEBAS; }
    }
  }
}
