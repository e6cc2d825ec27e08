/*
 * Defines a mutable 2D circle value made of a center and a radius, with approximate equality
 * through helper routines and ordering by radius.
 */
using UnityEngine;
using Rapid.Unity;
using System;

namespace Rapid.Unity
{
    public struct Circle2 : IEquatable<Circle2>, IComparable<Circle2>, IShape2
    {
        public Vector2 Position;
        public float   Radius;

        public void Set(Vector2 position, float radius)
        {
            Position = position;
            Radius   = radius;
        }

    #region Equality and comparison
        public bool Equals(Circle2 other)
        {
            // Both the position and the radius must pass the helpers' approximate tests.
            return VMath.Approximately(Position, other.Position) && Mathr.Approximately(Radius, other.Radius);
        }

        public override bool Equals(object obj)
        {
            return obj is Circle2 && Equals((Circle2)obj);
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ Radius.GetHashCode();
        }

        public int CompareTo(Circle2 other)
        {
            // Orders by descending radius: radius 3 against 2 returns -1, so sorting puts larger
            // circles first; equal radii return 0 regardless of position.
            return (Radius > other.Radius) ? -1 : ((Radius < other.Radius) ? 1 : 0);
        }
    #endregion Equality and comparison

        public override string ToString()
        {
            return "Circle2{" + Position + " r:" + Radius + "}";
        }

    }
}
