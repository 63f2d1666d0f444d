/*
 * Two small holders with value equality: ThreeTuple carries an int and two doubles, Pair a query
 * position and a reference position. Pair's arithmetic methods change the instance in place and
 * return it, so calls chain but alter the original.
 */
using System;

namespace Models
{
    public class ThreeTuple : ICloneable
    {
        public ThreeTuple()
        {
            X = 0;
            Y = 0;
            Z = 0;
        }

        public ThreeTuple(int first, double second, double third)
        {
            X = first;
            Y = second;
            Z = third;
        }

        public int X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Shallow Copy
        /// </summary>
        /// <returns></returns>
        public ThreeTuple ShallowCopy()
        {
            return (ThreeTuple)this.MemberwiseClone();
        }

        #region ICloneable Members
        /// <summary>
        /// Gives the same result as ShallowCopy, since every member is a value type.
        /// </summary>
        public object Clone()
        {
            return new ThreeTuple()
            {
                X = this.X,
                Y = this.Y,
                Z = this.Z
            };
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as ThreeTuple;
            if (other == null)
            {
                return false;
            }

            // Doubles are compared exactly, so values differing in the last bit count as
            // different.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override int GetHashCode()
        {
            // Hashes X and Y only; tuples equal under Equals still share a hash, while tuples
            // differing only in Z collide.
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    public class Pair : ICloneable
    {
        public Pair()
        {
            QryPosition = 0.0;
            RefPosition = 0.0;
        }

        public Pair(double first, double second)
        {
            QryPosition = first;
            RefPosition = second;
        }


        public double QryPosition { get; set; }

        public double RefPosition { get; set; }

        /// <summary>
        /// Shallow Copy
        /// </summary>
        /// <returns></returns>
        public Pair ShallowCopy()
        {
            return (Pair)this.MemberwiseClone();
        }

        #region ICloneable Members
        public object Clone()
        {
            return new Pair(){
            	QryPosition = this.QryPosition, 
            	RefPosition = this.RefPosition
            };
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
                return true;

            Pair other = obj as Pair;

            if (other == null)
                return false;

            return (QryPosition == other.QryPosition && RefPosition == other.RefPosition);
        }

        public override int GetHashCode()
        {
            double hashQry = QryPosition;
            return hashQry.GetHashCode() ^ RefPosition.GetHashCode();
        }

        /// <summary>
        /// Example: new Pair(10, 20).Multiply(2).Add(1, 0) leaves the pair at (21, 40); call Clone
        /// first to keep the original values.
        /// </summary>
        public Pair Multiply(double factor)
        {
            QryPosition *= factor;
            RefPosition *= factor;
            return this;
        }

        public Pair Add(double qryOffset, double refOffset)
        {
            QryPosition += qryOffset; RefPosition += refOffset;
            return this;
        }

        /// <summary>
        /// Flips only the query coordinate within a map of the given length: length 100 and
        /// QryPosition 30 give 70, while RefPosition is unchanged.
        /// </summary>
        public Pair ComplementPosition(double length)
        {
            QryPosition = length - QryPosition;
            return this;
        }
    }
}
