/*
 * Declares the handler signature used for item-disposing notifications.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public delegate void DisposingItemEventHandler(object sender, EventArgs e);
}
