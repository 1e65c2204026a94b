/*
 * Event is a Member kind that adds no state; both constructors only pass through to Member.
 */
namespace Jalvador.TGDLib
{
    public class Event : Member
    {
        #region Constructors

        public Event()
            : base()
        {
        }

        public Event(Event source)
            : base(source)
        {
        }

        #endregion //Constructors
    }

}
