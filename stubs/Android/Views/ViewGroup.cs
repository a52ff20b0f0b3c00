// Stand-in for Android.Views.ViewGroup (Mono.Android): an ordered child list with layout params; no measuring.
using Android.Content;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            AddView(child, index, lp);
        }

        public virtual void AddView(View child, int width, int height)
        {
            var lp = GenerateDefaultLayoutParams();
            lp.Width = width;
            lp.Height = height;
            AddView(child, -1, lp);
        }

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (!CheckLayoutParams(@params)) @params = GenerateLayoutParams(@params);
            child.LayoutParameters = @params;
            if (index < 0 || index > children.Count) children.Add(child);
            else children.Insert(index, child);
            child.Parent = this;
            OnViewAdded(child);
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            var index = children.IndexOf(view);
            if (index >= 0) RemoveViewAt(index);
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = children[index];
            children.RemoveAt(index);
            child.Parent = null;
            if (child.IsAttachedToWindow) child.DispatchDetachedFromWindow();
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (children.Count > 0) RemoveViewAt(children.Count - 1);
        }

        public virtual void OnViewAdded(View child) { }

        /// <summary>
        /// Only the child order changes; Android's bringChildToFront also requests a layout and
        /// invalidates the group.
        /// </summary>
        public void BringChildToFront(View child)
        {
            if (children.Remove(child)) children.Add(child);
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;

        /// <summary>
        /// Android builds inflated params from the element's attribute set through
        /// generateLayoutParams; here default params get only a width and a height, and LayoutXml
        /// sets the margins, gravity and weight afterwards.
        /// </summary>
        internal LayoutParams GenerateInflatedLayoutParams(int width, int height)
        {
            var lp = GenerateDefaultLayoutParams();
            lp.Width = width;
            lp.Height = height;
            return lp;
        }

        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        public bool ClipChildren { get; private set; } = true;
        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
        public bool ClipToPadding { get; private set; } = true;
        public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

        /// <summary>
        /// This does nothing, so no layout animation runs here and nothing in the stub calls
        /// AttachLayoutAnimationParameters.
        /// </summary>
        public void ScheduleLayoutAnimation() { }

        protected virtual void AttachLayoutAnimationParameters(View child, LayoutParams @params, int index, int count) { }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (Equals(Tag, tag)) return this;
            foreach (var child in children.ToArray())
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null) return found;
            }
            return null;
        }

        internal override void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow) return;
            base.DispatchAttachedToWindow();
            foreach (var child in children.ToArray()) child.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow) return;
            foreach (var child in children.ToArray()) child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        internal override void DispatchGlobalLayout()
        {
            base.DispatchGlobalLayout();
            foreach (var child in children.ToArray()) child.DispatchGlobalLayout();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }

            public int Height { get; set; }

            public Animations.LayoutAnimationController.AnimationParameters LayoutAnimationParameters { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
            }
        }
    }
}
