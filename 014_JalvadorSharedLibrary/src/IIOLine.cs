using System;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>One IO line of the controller, in its hardware bank, with the name the user gave it.</summary>
    public interface IIOLine : INotifyPropertyChanged
    {
        Int32 Index { get; }
        IOSPACE.Bank Bank { get; }
        String FriendlyName { get; set; }
        String NameOrIndex { get; }
    }
}
