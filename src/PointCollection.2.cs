using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace Text2Video
{
    public class PointCollection : CollectionBase
    {
        public PointF this[int index]
        {
            get { return (PointF)this.InnerList[index]; }
            set { this.InnerList[index] = value; }
        }

        /// <summary>
        /// Lookup needs exact X and Y equality; no match returns PointF.Empty. The setter replaces
        /// every matching point, and does nothing when none match.
        /// </summary>
        public PointF this[PointF point]
        {
            get
            {
                foreach (PointF temp in this.InnerList)
                {
                    if (temp.X == point.X && temp.Y == point.Y)
                        return temp;
                }
                return PointF.Empty;
            }
            set
            {
                for (int i = 0; i < this.InnerList.Count; i++)
                {
                    if (this[i].X == point.X)
                    {
                        if (this[i].Y == point.Y)
                            this[i] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts before the first point whose X is not smaller, so ties go ahead of existing
        /// equal-X points. Example: X values 1,3,5 and new X 3 gives index 1. Setting by index or
        /// by value does not re-sort.
        /// </summary>
        public void Add(PointF point)
        {
            int i = 0;
            foreach (PointF temp in this.InnerList)
            {
                if (temp.X < point.X)
                    i++;
            }

            this.List.Insert(i, point);
        }

        public void Add(float x, float y)
        {
            this.Add(new PointF(x, y));
        }

        public void Remove(PointF point)
        {
            this.InnerList.Remove(point);
        }

        public PointF[] ToArray()
        {
            return (PointF[])this.InnerList.ToArray(typeof(PointF));
        }

        public bool IsLineEnd(PointF point)
        {
            // Only the first equal point's index is tested.
            return this.InnerList.IndexOf(point) == 0 || this.InnerList.IndexOf(point) == this.Count - 1;
        }
    }
}
