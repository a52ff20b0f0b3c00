using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using WelbeBex.Xplat.UI;

namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType() };

        /// <summary>
        /// The first parameter
        /// </summary>
        readonly P1 p1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        public ArgumentPasser(P1 p1)
        {
            // Holds the binder's data arguments. Each Create overload builds from these both the
            // binder's hash codes and the data object it carries.
            this.p1 = p1;
        }

        /// <summary>
        /// Binds p1 into the configurator, so the item's setup receives the data along with the
        /// item. Hash codes come from the item type and p1, so both count when binders are
        /// compared.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1), configurator.Apply(p1), p1, reloadIfDifferent, alwaysReload);
        }

        /// <summary>
        /// The configurator does not get the arguments here; they still go into the hash codes and
        /// the data object.
        /// </summary>
        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1), configurator, p1, reloadIfDifferent, alwaysReload);
        }

        /// <summary>
        /// Binder with no configuration at all; the item is only created, and the hash codes still
        /// depend on T and p1.
        /// </summary>
        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1), _ => { }, p1, reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType() };

        /// <summary>
        /// The first parameter and the second parameter
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        public ArgumentPasser(P1 p1, P2 p2)
        {
            // From two arguments up, the data object is a value tuple of all of them, not the bare
            // value.
            this.p1 = p1;
            this.p2 = p2;
        }

        /// <summary>
        /// The reload flags are passed on unchanged; how they are used is decided inside
        /// ItemBinder.Create.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2), configurator.Apply(p1, p2), (p1, p2), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2), configurator, (p1, p2), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2), _ => { }, (p1, p2), reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2, P3>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType(), p3?.GetType() };

        /// <summary>
        /// The first parameter, the second parameter, and the third parameter
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;
        readonly P3 p3;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2, P3}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        /// <param name="p3">P3.</param>
        public ArgumentPasser(P1 p1, P2 p2, P3 p3)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        /// <summary>
        /// The same pattern as the smaller passers: arguments are fixed in the configurator, then
        /// hashed and packed into a tuple.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, P3, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3), configurator.Apply(p1, p2, p3), (p1, p2, p3), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3), configurator, (p1, p2, p3), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3), _ => { }, (p1, p2, p3), reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2, P3, P4>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType(), p3?.GetType(), p4?.GetType() };

        /// <summary>
        /// The parameters
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;
        readonly P3 p3;
        readonly P4 p4;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2, P3, P4}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        /// <param name="p3">P3.</param>
        public ArgumentPasser(P1 p1, P2 p2, P3 p3, P4 p4)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
        }

        /// <summary>
        /// The data object is a four-element value tuple in parameter order, so code that reads it
        /// must use the same order.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, P3, P4, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4), configurator.Apply(p1, p2, p3, p4), (p1, p2, p3, p4), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4), configurator, (p1, p2, p3, p4), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4), _ => { }, (p1, p2, p3, p4), reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2, P3, P4, P5>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType(), p3?.GetType(), p4?.GetType(), p5?.GetType() };

        /// <summary>
        /// The parameters
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;
        readonly P3 p3;
        readonly P4 p4;
        readonly P5 p5;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2, P3, P4, P5}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        /// <param name="p3">P3.</param>
        public ArgumentPasser(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
            this.p5 = p5;
        }

        /// <summary>
        /// Five arguments: the configurator action takes the arguments first and the item last.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, P3, P4, P5, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5), configurator.Apply(p1, p2, p3, p4, p5), (p1, p2, p3, p4, p5), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5), configurator, (p1, p2, p3, p4, p5), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5), _ => { }, (p1, p2, p3, p4, p5), reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2, P3, P4, P5, P6>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType(), p3?.GetType(), p4?.GetType(), p5?.GetType(), p6?.GetType() };

        /// <summary>
        /// The parameters
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;
        readonly P3 p3;
        readonly P4 p4;
        readonly P5 p5;
        readonly P6 p6;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2, P3, P4, P5, P6}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        /// <param name="p3">P3.</param>
        public ArgumentPasser(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
            this.p5 = p5;
            this.p6 = p6;
        }

        /// <summary>
        /// Six arguments, hashed in the order given; reordering them changes the hash codes.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, P3, P4, P5, P6, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6), configurator.Apply(p1, p2, p3, p4, p5, p6), (p1, p2, p3, p4, p5, p6), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6), configurator, (p1, p2, p3, p4, p5, p6), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6), _ => { }, (p1, p2, p3, p4, p5, p6), reloadIfDifferent, alwaysReload);
        }
    }

    /// <summary>
    /// The ArgumentPasser is a tool to be able to safely erase the type of a binder and to create
    /// ItemBinders.
    /// </summary>
    public sealed class ArgumentPasser<P1, P2, P3, P4, P5, P6, P7>
    {
        /// <summary>
        /// The arguments types
        /// </summary>
        public Type[] Types => new[] { p1?.GetType(), p2?.GetType(), p3?.GetType(), p4?.GetType(), p5?.GetType(), p6?.GetType(), p7?.GetType() };

        /// <summary>
        /// The parameters
        /// </summary>
        readonly P1 p1;
        readonly P2 p2;
        readonly P3 p3;
        readonly P4 p4;
        readonly P5 p5;
        readonly P6 p6;
        readonly P7 p7;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentPasser{P1, P2, P3, P4, P5, P6, P7}"/> class.
        /// </summary>
        /// <param name="p1">P1.</param>
        /// <param name="p2">P2.</param>
        /// <param name="p3">P3.</param>
        public ArgumentPasser(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
            this.p5 = p5;
            this.p6 = p6;
            this.p7 = p7;
        }

        /// <summary>
        /// Seven arguments is the widest passer; ActionExtensions still supplies the Apply overload
        /// it needs.
        /// </summary>
        public ItemBinder Create<T>(Action<P1, P2, P3, P4, P5, P6, P7, T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6, p7), configurator.Apply(p1, p2, p3, p4, p5, p6, p7), (p1, p2, p3, p4, p5, p6, p7), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(Action<T> configurator, bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6, p7), configurator, (p1, p2, p3, p4, p5, p6, p7), reloadIfDifferent, alwaysReload);
        }

        public ItemBinder Create<T>(bool reloadIfDifferent = false, bool alwaysReload = false) where T : ICollectionViewItem
        {
            return ItemBinder.Create<T>(ItemBinder.BuildHashCodes(typeof(T), p1, p2, p3, p4, p5, p6, p7), _ => { }, (p1, p2, p3, p4, p5, p6, p7), reloadIfDifferent, alwaysReload);
        }
    }
}
