/*
 * Tests the core library: the frame clock and how it publishes to RTime, easing curves,
 * fixed-point numbers, bit masks, enum parsing, rectangle anchors, array helpers, 2-D grids, the
 * binary heap and named resource collections. Each test builds its own objects; the clock test
 * also reads RTime, which shows the values of the registered global clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rapid;
using Rapid.Collections;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        // Frame clock
        [Fact]
        public void GlobalClockTicksScalesAndPublishesToRTime() {
            // Constructing this clock makes it RTime.Clock, so the values it ticks are what RTime
            // reports.
            var clock = new Clock(true, true);
            Assert.Same(clock, RTime.Clock);
            clock.TimeScale = 0.5f;
            clock.FrameTick();
            Assert.Equal(1, RTime.FrameCount);
            // Delta is RealDelta scaled by TimeScale, here halved.
            Assert.Equal(clock.RealDelta * 0.5f, RTime.Delta);
            clock.FixedDelta = 0.02f;
            clock.FixedFrameTick();
            // The fixed step of 0.02 times the time scale of 0.5 gives 0.01.
            Assert.Equal(0.01, RTime.FixedTime, 6);
            Assert.Equal(RTime.FixedTime, clock.FixedTime);
            clock.Reset();
            // Reset zeroes the clock's fixed time and what RTime reports.
            Assert.Equal(0.0, RTime.FixedTime + clock.FixedTime);
            Assert.Equal(0f, RTime.Delta);
        }

        [Fact]
        public void ClockClampsAStallToMaxDeltaAndStopsAtTimeScaleZero() {
            var clock = new Clock(true, false);
            clock.MaxDelta = 0.001f;
            // A 5 ms stall is longer than the 0.001 MaxDelta, so the tick's real delta must be
            // clamped down to it.
            Thread.Sleep(5);
            clock.TimeScale = 0f;
            clock.FrameTick();
            Assert.Equal(0.001f, clock.RealDelta);
            Assert.True(clock.Stopped);
            Assert.Equal(0f, clock.Delta);
            // A time scale of zero marks the clock stopped, and both scaled deltas are zero.
            Assert.Equal(0f, clock.DeltaK);
        }

        // Easing
        [Fact]
        public void EaseCurvesAnimateAndPunch() {
            // Halfway through QuadInOut from 0 to 10 gives the midpoint 5.
            Assert.Equal(5f, EaseType.QuadInOut.Animate(0.5f, 0f, 10f), 4);
            Assert.Equal(0.25f, EaseType.Linear.Animate(0.25f), 4);
            Assert.Equal(10f, EaseMath.Bounce(1f, 0f, 10f), 4);
            // The punch returns to zero at the end of its time.
            Assert.Equal(0f, EaseMath.Punch(1f, 3f));
            Assert.Equal(1.5f * Mathr.Sin(2f * Mathr.PI / 3f), EaseType.Punch.Animate(0.1f, 2f, 5f), 4);
        }

        [Fact]
        public void SpringClampsTimeWhileOtherCurvesExtrapolate() {
            // Spring clamps time 2 to the end value of 10, while QuadIn continues the curve: 10 ×
            // 2² = 40.
            Assert.Equal(10f, EaseMath.Spring(2f, 0f, 10f), 4);
            Assert.Equal(40f, EaseMath.QuadIn(2f, 0f, 10f), 4);
        }

        // Fixed-point numbers
        [Fact]
        public void FixedPointArithmeticComparisonsAndConversions() {
            fint a = fint.FromDouble(2.5);
            // 10240 is 2.5 × 4096, and Third's 1365 is 4096 / 3 truncated, so these checks pin the
            // raw scale at 4096.
            Assert.Equal(10240, a.raw);
            Assert.Equal(7.5, (a * 3).DoubleValue);
            Assert.Equal(1.25, (a / fint.Two).DoubleValue);
            Assert.Equal(-1.0, (fint.Half - fint.FromDouble(1.5)).DoubleValue);
            // The int cast truncates 2.5 to 2.
            Assert.Equal(2, (int)a);
            Assert.True(a.CompareTo(fint.Two) > 0 && !a.Equals(fint.Two));
            Assert.Equal(1365, fint.Third.raw);
            Assert.Equal(3.0, flong.Sqrt(flong.FromWholeNumber(9)).DoubleValue, 2);
            Assert.Equal(new FVector2(1, 2), new FVector2(1, 2));
        }

        [Fact]
        public void FixedPointProductsAndQuotientsAboveOneHundredTwentyEight() {
            // Results and operands above 128 must come through multiplication and division intact,
            // with the sign kept for -200 / 2.
            Assert.Equal(200, (int)((fint)20 * 10));
            Assert.Equal(100, (int)((fint)200 / fint.Two));
            Assert.Equal(-100, (int)((fint)(-200) / fint.Two));
        }

        [Fact]
        public void FlongWholeNumbersAndProductsPastTheIntRange() {
            // Whole numbers of a million and a product of five million must round-trip through
            // flong.
            Assert.Equal(1000000.0, flong.FromWholeNumber(1000000).DoubleValue);
            Assert.Equal(5000000.0, (flong.FromWholeNumber(5) * 1000000).DoubleValue);
        }

        [Fact]
        public void FixedPointDivisionByZeroAndNegativeRootThrow() {
            Assert.Throws<DivideByZeroException>(() => fint.One / fint.Zero);
            Assert.Throws<ArithmeticException>(() => flong.Sqrt(flong.OneMinus));
        }

        // Masks, Enum<T>, anchors, array helpers
        [Fact]
        public void MasksEnumsAnchorsAndArrays() {
            // The flag at index 3 is 8, SetFlags with 2 adds 2, so the mask is 10 and the set
            // indices are 1 and 3.
            int mask = Mask.SetFlagAt(0, 3, true) | Mask.SetFlags(0, 2, true);
            Assert.Equal(10, mask);
            var indices = new int[32];
            Assert.Equal(2, Mask.GetFlagArray(mask, indices));
            Assert.Equal(new[] { 1, 3 }, indices.Take(2));
            Assert.False(Mask.GetFlagAt(Mask.FlagOffAt(mask, 3), 3));
            // "Cycle" parses to LoopMode.Loop.
            Assert.Equal(LoopMode.Loop, Enum<LoopMode>.Parse("Cycle"));
            float l, r, b, t;
            // The anchor is the top-left corner at (10, 20): the width of 4 gives a right edge of
            // 14, and the height of 6 gives a bottom of 20 − 6 = 14.
            RectangleAnchor2.TopLeft.GetRectMinMax(10f, 20f, 4f, 6f, out l, out r, out b, out t);
            Assert.Equal(new[] { 10f, 14f, 14f, 20f }, new[] { l, r, b, t });
            Assert.Equal(RectangleAnchor2.TopRight, RectangleAnchor2.TopLeft.GetFlippedHorizontal());
            Assert.Equal(new[] { 1, 2, 0, 0 }, new[] { 1, 2, 3 }.GetExpandedCopy(2).Take(4));
            var list = new List<string> { "a" };
            // Growing the list to count 3 pads it with nulls.
            list.ExpandCapacity(3);
            Assert.Equal(new[] { "a", null, null }, list);
        }

        [Fact]
        public void FullMaskHasEveryFlagAndCenterAnchorSplitsBothWays() {
            // The mask -1 has all 32 bits set, including bit 30.
            Assert.True(Mask.GetFlags(-1, 1 << 30));
            Assert.Equal(32, Mask.GetFlagArray(-1, new int[32]));
            float l, r, b, t;
            // A centred 4 by 6 rectangle at the origin spans −2 to 2 and −3 to 3.
            RectangleAnchor2.Center.GetRectMinMax(0f, 0f, 4f, 6f, out l, out r, out b, out t);
            Assert.Equal(new[] { -2f, 2f, -3f, 3f }, new[] { l, r, b, t });
            Assert.Equal(0f, RectangleAnchor2.Top.GetOffsetX(5f));
        }

        [Fact]
        public void EnumParseIsCaseSensitive() {
            Assert.Throws<ArgumentException>(() => Enum<LoopMode>.Parse("cycle"));
        }

        // 2-D grids
        [Fact]
        public void GridsIndexRowMajorAndSectorsShift() {
            // 4 by 2 has power-of-two sides and gives the squared grid; 3 by 2 gives the plain
            // grid.
            IGrid2<int> square = Grid2.CreateGrid(new Point2(4, 2), new int[8]);
            IGrid2<int> plain = Grid2.CreateGrid(new Point2(3, 2), new int[6]);
            Assert.IsType<GridSquared2<int>>(square);
            Assert.IsType<Grid2<int>>(plain);
            square.Set(1, 1, 7);
            plain.Set(new Point2(1, 1), 9);
            // Row-major indexing puts (1, 1) at 1 × 4 + 1 = 5 in the width-4 grid and 1 × 3 + 1 =
            // 4 in the width-3 grid.
            Assert.Equal(7, square.Elements[5]);
            Assert.Equal(9, plain[4]);
            var sectors = new SectorGridSquared2<int>(new Point2(4, 4), 32);
            // With 32-unit sectors, (70, 10) falls in sector (70 / 32, 10 / 32) = (2, 0), whose
            // world corner is (64, 0); the 4 by 4 grid holds 16 sectors.
            Assert.Equal(new Point2(2, 0), sectors.ToSector(70, 10));
            Assert.Equal(new Point2(64, 0), sectors.ToWorld(new Point2(2, 0)));
            Assert.Equal(16, sectors.Count());
        }

        [Fact]
        public void SquaredGridsRefuseSidesThatAreNotPowersOfTwo() {
            // 6 is not a power of two, and neither is the sector size 24. Zero or a sector size of
            // 1 also throws.
            Assert.Throws<NonPowerOfTwoException>(() => new GridSquared2<int>(4, 6));
            Assert.Throws<Exception>(() => new GridSquared2<int>(0, 4));
            Assert.Throws<NonPowerOfTwoException>(() => new SectorGridSquared2<int>(new Point2(4, 4), 24));
            Assert.Throws<Exception>(() => new SectorGridSquared2<int>(new Point2(4, 4), 1));
        }

        [Fact]
        public void SquaredGridResizeRefillsWithDefaultValue() {
            var grid = new GridSquared2<int>(2, 2);
            grid.Fill(5);
            grid.DefaultValue = 1;
            grid.SetSize(4, 4);
            // After the resize, all 16 cells hold the new DefaultValue 1 rather than the old fill
            // of 5.
            Assert.Equal(16, grid.Count(v => v == 1));
        }

        // Priority heap
        [Fact]
        public void BinaryHeapPopsInPriorityOrder() {
            // The heap starts with capacity 2 and must grow to hold six values, including a
            // duplicate 1.
            var heap = new BinaryHeap<int>(2);
            foreach (int v in new[] { 5, 1, 4, 2, 3, 1 }) {
                heap.Push(v);
            }
            Assert.Equal(1, heap.PopAllCopy().First()); // stops early, heap stays whole
            // PopAllCopy yields the values in priority order without emptying the heap, so the
            // count stays 6 and Pop still starts from the smallest.
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5 }, heap.PopAllCopy().ToArray());
            Assert.Equal(6, heap.Count);
            Assert.Equal(1, heap.Pop());
            Assert.Equal(1, heap.Pop());
            Assert.Equal(2, heap.Pop());
        }

        [Fact]
        public void PoppingAnEmptyHeapThrows() {
            var heap = new BinaryHeap<int>(4);
            // ThrowsAny also accepts exception types derived from IndexOutOfRangeException.
            Assert.ThrowsAny<IndexOutOfRangeException>(() => heap.Pop());
        }

        // Named resource collections
        private sealed class Named
        {
            public string Name;
        }

        private sealed class NameLookup : IResourceIdLookup<Named>
        {
            /// <summary>
            /// The id of a resource is its Name, and a null resource has a null id.
            /// </summary>
            public string GetResourceId(Named resource) { return resource == null ? null : resource.Name; }
        }

        [Fact]
        public void ResourceCollectionFindsByIdWithPlaceholder() {
            var a = new Named { Name = "a" };
            var b = new Named { Name = "b" };
            var placeholder = new Named { Name = "?" };
            var collection = new ResourceCollection<Named>("Things", 2, new NameLookup()) { DefaultPlaceholder = placeholder };
            collection.Add(a);
            collection.Add(b);
            Assert.Same(b, collection.Find("b"));
            // A miss, or a null id, gives the placeholder from TryFind.
            Assert.Same(placeholder, collection.TryFind("zzz"));
            Assert.Same(placeholder, collection.TryFind(null));
            Assert.Equal("a", ((IResourceCollection)collection).GetId((object)a));
            Assert.Same(a, ((IResourceCollection)collection).TryFindResource("a"));
            Assert.True(collection.Remove(a));
            Assert.False(collection.Remove(a));
            // After removal, the non-generic TryFindResource returns null rather than the
            // placeholder.
            Assert.Null(collection.TryFindResource("a"));
        }

        [Fact]
        public void ResourceCollectionRejectsDuplicatesMissesAndEmptyIds() {
            var a = new Named { Name = "a" };
            var collection = new ResourceCollection<Named>("Things", new List<Named> { a }, new NameLookup());
            // Adding the same id twice, a Find that misses, and a Find with an empty id all throw.
            Assert.Throws<Exception>(() => collection.Add(a));
            Assert.Throws<Exception>(() => collection.Find("b"));
            Assert.Throws<Exception>(() => collection.Find(""));
        }
    }
}
