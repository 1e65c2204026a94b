/*
 * Plain settable holder pairing an untyped factory with image and text strings.
 */
namespace Jalvador.MotionPerfect
{
    public class MemoryToolInfo
    {
        /// <summary>
        /// Typed as object, so readers must cast before use.
        /// </summary>
        public object Factory { get; set; }

        public string Image { get; set; }

        public string Text { get; set; }
    }
}
