using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    public interface ITool : INotifyPropertyChanged
    {
        string Name { get; }

        /// <summary>
        /// Hibernate releases the tool's heavy state while keeping it restorable; WakeUp brings it
        /// back.
        /// </summary>
        void WakeUp();
        void Hibernate();
        bool IsHibernated { get; }

        /// <summary>
        /// This method is used ONLY for determining the priority of other tools for the changing the 
        /// connection state away from this tool. Higher number means higher priority (ie. lesser
        /// chance of disconnect for a favour of other, lower-priority tools)
        /// </summary>
        double ConnectionLoad { get; }

        IToolFactory Factory { get; }
        IMainWindow MainWindow { get; }
        IController Controller { get; }
        /// <summary>
        /// <para>
        /// The <see cref="IToolControl"/> instance, as product of <see cref="IToolFactory.CreateInstance"/> method
        /// </para>
        /// <para>
        /// Make sure the reference is weak here (ToolBase may implement the counter-measure when reference needs to be held here weakly)
        /// </para>
        /// </summary>
        IToolControl Control { get; }

        /// <summary>
        /// Connection state the tool needs before it can work.
        /// </summary>
        ConnectionState RequiredState { get; }


        /// <summary>
        /// Position saved by Serialize and restored by Deserialize; ResetLastPosition drops it.
        /// </summary>
        ToolPositionSettings LastPosition { get; }

        void Serialize();
        void Deserialize();

        string Title { get; set;  }

        void ResetLastPosition();
    }
}
