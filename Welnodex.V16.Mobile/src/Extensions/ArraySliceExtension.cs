/*
 * Gives a one-dimensional view of a 2D array. ArraySlice2D fixes the second index, so view[i]
 * reads and writes arr[i, dimension] directly, and Length counts the first dimension.
 */
namespace Welnodex.V16.Mobile.Extensions
{
    internal static class ArraySliceExtension
    {
        public static ArraySlice2D<T> Slice<T>(this T[,] arr, int dimension)
        {
            return new ArraySlice2D<T>(arr, dimension);
        }
    }

    public class ArraySlice2D<T>
    {
        private readonly T[,] arr;
        private readonly int dimension;

        public ArraySlice2D(T[,] arr, int dimension)
        {
            this.arr = arr;
            this.dimension = dimension;
            Length = arr.GetUpperBound(0) + 1;
        }

        public int Length { get;}

        public T this[int index]
        {
            get { return arr[index, dimension]; }
            set { arr[index, dimension] = value; }
        }
    }
}
