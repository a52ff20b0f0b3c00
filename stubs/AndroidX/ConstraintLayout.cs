// Stand-in for AndroidX ConstraintLayout (AndroidX.ConstraintLayout.Widget): a ViewGroup whose ConstraintSet is recorded and stored, never laid out.
using Android.Content;
using Android.Views;

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }

        /// <summary>The constraints last applied to this layout (a copy), for a host or test to read.</summary>
        public ConstraintSet AppliedConstraints { get; internal set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? GenerateDefaultLayoutParams() : new LayoutParams(p);

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public const int Left = 1;
            public const int Right = 2;
            public const int Top = 3;
            public const int Bottom = 4;

            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public bool ConstrainedWidth { get; set; }

            public bool ConstrainedHeight { get; set; }
        }
    }

    /// <summary>Records, per view id, its size and its connections; ApplyTo stores a copy on the layout and lays nothing out.</summary>
    public class ConstraintSet : Java.Lang.Object
    {
        public const int ParentId = 0;
        public const int MatchParent = -1;
        public const int WrapContent = -2;
        public const int MatchConstraint = 0;
        public const int ConstraintWrapContent = -2;
        public const int Left = 1;
        public const int Right = 2;
        public const int Top = 3;
        public const int Bottom = 4;
        public const int Baseline = 5;
        public const int Start = 6;
        public const int End = 7;

        private readonly Dictionary<int, Constraint> constraints = new Dictionary<int, Constraint>();

        public static class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
        }

        /// <summary>What is recorded for one view: its size (null when not set) and its sides' connections.</summary>
        public sealed class Constraint
        {
            public int? Width { get; set; }
            public int? Height { get; set; }
            public string DimensionRatio { get; set; }
            public Dictionary<int, (int EndId, int EndSide, int Margin)> Connections { get; } = new Dictionary<int, (int, int, int)>();

            internal Constraint Copy()
            {
                var copy = new Constraint { Width = Width, Height = Height, DimensionRatio = DimensionRatio };
                foreach (var pair in Connections)
                {
                    copy.Connections[pair.Key] = pair.Value;
                }
                return copy;
            }
        }

        public IReadOnlyDictionary<int, Constraint> Constraints => constraints;

        public Constraint GetConstraint(int id)
        {
            if (!constraints.TryGetValue(id, out var constraint))
            {
                constraints[id] = constraint = new Constraint();
            }
            return constraint;
        }

        /// <summary>
        /// Copies the set last applied with ApplyTo, or leaves this set empty when none was, while
        /// ConstraintSet.Clone reads each child's layout params instead, so constraints from XML or
        /// set directly on children are not seen here.
        /// </summary>
        public void Clone(ConstraintLayout constraintLayout)
        {
            constraints.Clear();
            if (constraintLayout.AppliedConstraints != null)
            {
                CopyInto(constraintLayout.AppliedConstraints, this);
            }
        }

        /// <summary>
        /// Children's layout params are left untouched here, while ConstraintSet.ApplyTo writes the
        /// constraints into them and requests a layout.
        /// </summary>
        public void ApplyTo(ConstraintLayout constraintLayout)
        {
            var applied = new ConstraintSet();
            CopyInto(this, applied);
            constraintLayout.AppliedConstraints = applied;
        }

        public void Connect(int startId, int startSide, int endId, int endSide) => Connect(startId, startSide, endId, endSide, 0);

        public void Connect(int startId, int startSide, int endId, int endSide, int margin)
            => GetConstraint(startId).Connections[startSide] = (endId, endSide, margin);

        public void ConstrainWidth(int viewId, int width) => GetConstraint(viewId).Width = width;

        public void ConstrainHeight(int viewId, int height) => GetConstraint(viewId).Height = height;

        public void SetDimensionRatio(int viewId, string ratio) => GetConstraint(viewId).DimensionRatio = ratio;

        public void Clear(int viewId) => constraints.Remove(viewId);

        public void Clear(int viewId, int anchor) => GetConstraint(viewId).Connections.Remove(anchor);

        public void CenterHorizontally(int viewId, int toView)
        {
            Connect(viewId, Left, toView, Left);
            Connect(viewId, Right, toView, Right);
        }

        public void CenterVertically(int viewId, int toView)
        {
            Connect(viewId, Top, toView, Top);
            Connect(viewId, Bottom, toView, Bottom);
        }

        private static void CopyInto(ConstraintSet from, ConstraintSet to)
        {
            foreach (var pair in from.constraints)
            {
                to.constraints[pair.Key] = pair.Value.Copy();
            }
        }
    }

    /// <summary>Anchor sides, numbered as ConstraintSet's sides.</summary>
    public class ConstraintAnchor : Java.Lang.Object
    {
        public const int Left = ConstraintSet.Left;
        public const int Right = ConstraintSet.Right;
        public const int Top = ConstraintSet.Top;
        public const int Bottom = ConstraintSet.Bottom;

        public enum Type
        {
            Left = ConstraintSet.Left,
            Right = ConstraintSet.Right,
            Top = ConstraintSet.Top,
            Bottom = ConstraintSet.Bottom,
            Start = ConstraintSet.Start,
            End = ConstraintSet.End,
        }
    }

    /// <summary>Sides, numbered as ConstraintSet's sides.</summary>
    public enum ConstraintSetCircleDirection
    {
        Left = ConstraintSet.Left,
        Right = ConstraintSet.Right,
        Top = ConstraintSet.Top,
        Bottom = ConstraintSet.Bottom,
    }

    /// <summary>Sides, numbered as ConstraintSet's sides.</summary>
    public static class Constraint
    {
        public const int Left = ConstraintSet.Left;
        public const int Right = ConstraintSet.Right;
        public const int Top = ConstraintSet.Top;
        public const int Bottom = ConstraintSet.Bottom;
    }
}
