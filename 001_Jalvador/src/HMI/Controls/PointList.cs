/*
 * Wraps a list of points and calls a caller-supplied EventHandler after every Add or AddRange, so
 * an owner can react to changes. Reads go through the indexer, Count, ToArray and the enumerator
 * and never raise the callback, which receives this list as sender and null event arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace Jalvador.HMI.Controls
{
    class PointList : IEnumerable
    {
        public Point this[int index]
        {
            get
            {
                return points[index];
            }
        }
        public int Count
        {
            get
            {
                return points.Count;
            }
        }
        public Point[] ToArray()
        {
            return points.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return points.GetEnumerator();
        }
        public void AddRange(Point[] points)
        {
            this.points.AddRange(points);
            // The callback runs once per AddRange call, not once per added point.
            OnPointListChanged(this, null);
        }
        public void Add(Point point)
        {
            points.Add(point);
            OnPointListChanged(this, null);
        }

        EventHandler OnPointListChanged;

        List<Point> points = new List<Point>();

        public PointList(EventHandler OnPointListChanged)
        {
            this.OnPointListChanged = OnPointListChanged;
        }
    }
}
