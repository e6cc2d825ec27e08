/*
 * Two-component value type holding fint x and y values, with shared whole-number constant vectors
 * and string and hash overrides.
 */
namespace Rapid
{
    public struct FVector2
    {
        public fint x;
        public fint y;
        /// <summary>
        /// Each int argument goes through fint.FromWholeNumber, so this constructor only builds
        /// whole-number vectors.
        /// </summary>
        public FVector2(int x, int y)
        {
            this.x = fint.FromWholeNumber(x);
            this.y = fint.FromWholeNumber(y);
        }
        public static readonly FVector2 Zero = new FVector2(0, 0);
        public static readonly FVector2 One = new FVector2(1, 1);
        public static readonly FVector2 Right = new FVector2(1, 0);
        public static readonly FVector2 Up = new FVector2(0, 1);

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return (int)(this.x ^ (this.y << 10));
        }
        public override string ToString()
        {
            // Doubled braces print as literal braces around the two components.
            return $"{{x:{this.x.ToString()} y:{this.y.ToString()}}}";
        }
    }
}
