/*
 * Keeps points ordered by ascending X by inserting each new point after every existing point with
 * smaller X.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace Text2Video
{
    public partial class PointCollection : CollectionBase
    {
        public void Add(PointF point)
        {
            int i = 0;
            foreach (PointF temp in this.InnerList)
            {
                // Strict less-than puts a new point before existing equal-X points, so with Xs
                // 1,3,5, adding X=3 gives index 1.
                if (temp.X < point.X)
                    i++;
            }

            this.List.Insert(i, point);
        }

        public void Add(float x, float y)
        {
            this.Add(new PointF(x, y));
        }
    }
}
