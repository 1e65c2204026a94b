/*
 * Shows the find results that could not be replaced, as a list bound to the given collection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect
{
    public partial class FindReplaceNotReplaced : UserControl
    {
        public FindReplaceNotReplaced(int matchCount, List<IFindReplaceResult> notReplaced)
        {
            InitializeComponent();

            // The list is bound directly, so it does not update when items are added to it later.
            __list.ItemsSource = notReplaced;
        }// c'tor

    }// FindReplaceNotReplaced

}// Jalvador.MotionPerfect
