/*
 * Holds an immutable description of one cell: the view type, its data, a configurator and two
 * hashes. The full Hash serves as the binder's GetHashCode and its equality, and the diff compares
 * it with the hashes saved before. The With overloads wrap between one and seven arguments in the
 * ArgumentPasser of matching arity.
 */
using System;
using System.Collections;
using System.Linq;

namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Hold the reusable model for how to bind an item to a view.
    /// The library will use the ItemBinder to determine how to create a cell, whether cells have diverged, etc.
    /// </summary>
    public sealed class ItemBinder : IEquatable<ItemBinder>
    {
        /// <summary>
        /// Stored as dynamic so that an Action&lt;T&gt; for any view type fits in a single field.
        /// </summary>
        internal dynamic Configurator { get; private set; }
        public Type ItemType { get; private set; }
        internal object Data { get; private set; }
        /// <summary>
        /// The full hash built by BuildHashCodes; GetHashCode returns it, so it must not change
        /// while the binder is in use.
        /// </summary>
        public int Hash { get; private set; }
        public int DataOnlyHash { get; private set; }
        public bool ReloadIfDifferent { get; private set; }
        public bool AlwaysReload { get; private set; }

        ItemBinder() { }

        /// <summary>
        /// Callers are expected to pass the output of BuildHashCodes for the same T, so that Hash
        /// includes the type name.
        /// </summary>
        internal static ItemBinder Create<T>((int fullHash, int dataOnlyHash) hashes, Action<T> configurator, object data, bool reloadIfDifferent = false, bool alwaysReload = false)
            where T : ICollectionViewItem
        {
            var retVal = new ItemBinder()
            {
                Configurator = configurator,
                ItemType = typeof(T),
                Data = data,
                Hash = hashes.fullHash,
                DataOnlyHash = hashes.dataOnlyHash,
                ReloadIfDifferent = reloadIfDifferent,
                AlwaysReload = alwaysReload,
            };

            return retVal;
        }

        public override int GetHashCode()
        {
            return this.Hash;
        }

        /// <summary>
        /// The full hash starts from the type name, then adds each enumerable argument element by
        /// element and every other argument as its own hash, with 0 for null. So two distinct lists
        /// holding {1,2} give the same full hash. The data-only hash uses each argument's own hash
        /// and never expands collections. With exactly one argument it is that argument's hash
        /// directly, or -1 if it is null. System.HashCode uses a per-process random seed, so these
        /// values only match within one run.
        /// </summary>
        internal static (int fullHash, int dataOnlyHash) BuildHashCodes(Type itemType, params object[] ps)
        {
            var hashCode = new HashCode();
            var dataOnlyHashCode = new HashCode();

            int? directDataOnlyHash = ps.Count() == 1 ? ps.FirstOrDefault()?.GetHashCode() ?? -1 : null;

            hashCode.Add(itemType.Name);

            foreach (var p in ps)
            {
                dataOnlyHashCode.Add(p is null ? 0 : p.GetHashCode());

                if (p is not null && p is IEnumerable collection)
                {
                    foreach (var i in collection)
                    {
                        hashCode.Add(i is null ? 0 : i.GetHashCode());
                    }
                }
                else
                {
                    hashCode.Add((p is null ? 0 : p.GetHashCode()));
                }
            }

            return (hashCode.ToHashCode(), directDataOnlyHash ?? dataOnlyHashCode.ToHashCode());
        }

        /// <summary>
        /// Two binders are equal when the item type and the full hash both match; data and
        /// configurator are not compared.
        /// </summary>
        public bool Equals(ItemBinder other) => ItemType.Equals(other.ItemType) && Hash == other.Hash;

        /// <summary>
        /// Anything that is not an ItemBinder, including null, gives false.
        /// </summary>
        public override bool Equals(object obj) => (obj as ItemBinder)?.Equals(this) ?? false;

        public static ArgumentPasser<P1> With<P1>(P1 p1)
            => new ArgumentPasser<P1>(p1);

        public static ArgumentPasser<P1,P2> With<P1,P2>(P1 p1, P2 p2)
            => new ArgumentPasser<P1,P2>(p1,p2);

        public static ArgumentPasser<P1,P2,P3> With<P1,P2,P3>(P1 p1, P2 p2, P3 p3)
            => new ArgumentPasser<P1, P2, P3>(p1,p2,p3);

        public static ArgumentPasser<P1,P2,P3,P4> With<P1,P2,P3,P4>(P1 p1, P2 p2, P3 p3, P4 p4)
            => new ArgumentPasser<P1,P2,P3,P4>(p1,p2,p3,p4);

        public static ArgumentPasser<P1,P2,P3,P4,P5> With<P1,P2,P3,P4,P5>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5)
            => new ArgumentPasser<P1,P2,P3,P4,P5>(p1,p2,p3,p4,p5);

        public static ArgumentPasser<P1,P2,P3,P4,P5,P6> With<P1,P2,P3,P4,P5,P6>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6)
            => new ArgumentPasser<P1,P2,P3,P4,P5,P6>(p1,p2,p3,p4,p5,p6);

        public static ArgumentPasser<P1,P2,P3,P4,P5,P6,P7> With<P1,P2,P3,P4,P5,P6,P7>(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7)
            => new ArgumentPasser<P1,P2,P3,P4,P5,P6,P7>(p1,p2,p3,p4,p5,p6,p7);
    }
}
