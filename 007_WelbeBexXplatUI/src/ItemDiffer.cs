using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using AndroidX.RecyclerView.Widget;
using LogLevel = WelbeBex.Xplat.UI.Droid.XCollectionView.Configuration.LogLevels;

namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Builds DiffUtil callbacks from stored row fingerprints and new items. It also checks, by
    /// reflection, whether a model type's hash code follows its member values rather than the
    /// instance.
    /// </summary>
    static class ItemDiffer
    {
        /// <summary>
        /// Per-type cache of VerifyStableHashCode results, shared across threads. Once a result is
        /// stored, later calls for that type return it without looking at the instance passed in.
        /// </summary>
        static ConcurrentDictionary<Type, bool> stableHashVerifications = new ConcurrentDictionary<Type, bool>();

        /// <summary>
        /// Objects currently being cloned on this thread, from the root down to the current member.
        /// </summary>
        [ThreadStatic]
        static System.Collections.Generic.List<object> clonePath;

        /// <summary>
        /// oldHashes must hold one entry per row currently displayed, in display order, because
        /// DiffSet reads it by old position.
        /// </summary>
        public static DiffSet GetDiff<TValue>((int hash, bool? mustReload, bool? mustReloadIfDifferentHash)[] oldHashes, IEnumerable<TValue> newData) where TValue : IEquatable<TValue>
        {
            var newList = newData.Cast<object>().ToArray();

            // ToArray copies oldHashes, so later changes to the caller's array do not reach the
            // diff.
            return new DiffSet(oldHashes.ToArray(), newList);
        }

        /// <summary>
        /// Sections are flattened in the dictionary's enumeration order. The old fingerprints must
        /// have been built with the same order and the same header rule, or every row shifts.
        /// </summary>
        public static DiffSet GetDiff<TKey, TValue>((int hash, bool? mustReload, bool? mustReloadIfDifferentHash)[] oldHashes, IDictionary<TKey, IEnumerable<TValue>> newSections, bool displayHeaders)
            where TKey : IEquatable<TKey>
            where TValue : IEquatable<TValue>
        {
            var newListWithHeaders = new System.Collections.Generic.List<object>();
            foreach (var (key, value) in newSections)
            {
                // No header row is added for int keys, or for keys whose IsLeft() returns true,
                // even when displayHeaders is set. Any other key becomes a row placed before its
                // items.
                if (displayHeaders && (key is not int && (key as Either<int?, ItemBinder>)?.IsLeft() != true))
                {
                    newListWithHeaders.Add(key);
                }

                foreach (var v in value)
                {
                    newListWithHeaders.Add(v);
                }
            }

            return new DiffSet(oldHashes.ToArray(), newListWithHeaders.ToArray());
        }

        /// <summary>
        /// Diagnostic only: it never changes the diff. Example: hashes [7, 3, 7] log "7 @ indexes
        /// 0,2".
        /// </summary>
        internal static void WarnIfDiffHashCodesNotUnique(int[] newHashes, string detail)
        {
            // Returns before grouping whenever warnings would be dropped anyway.
            if(Droid.XCollectionView.Config.LogLevel > LogLevel.Warning){
                return;
            }

            var duplicatedHash = newHashes.Select((h, idx) => (idx, h)) // keep the index of the hash
                                          .GroupBy(h => h.h) // remove those that are not duplicates
                                          .Where(g => g.Count() > 1)
                                          .ToDictionary(g => g.Key, g => g.Select(t => t.idx).ToArray());

            if (duplicatedHash.Keys.Any())
            {
                Logger.Warning($"Non-unique hashcodes detected in Diff ({detail})");

                foreach (var e in duplicatedHash)
                {
                    Logger.Warning($"--Duplicated hash: {e.Key} @ indexes {string.Join(",", e.Value.ToArray())}");
                }
            }
        }

        /// <summary>
        /// An empty array counts as unique.
        /// </summary>
        internal static bool HashCodesAreUnique(int[] hashes)
        {
            return hashes.Distinct().Count() == hashes.Count();
        }


        /// <summary>
        /// Verify whether a model will have a meaningful hashcode. We want the hascode to represent the state of the
        /// object; so its result shouldn't change once called.
        /// For instance, by default, the hashcode of an object is based on its memory pointer, which is useless for
        /// comparison and will be false to consider the two objects different if we call the hashcode before and after updates.
        /// </summary>
        [UnconditionalSuppressMessage("Trimming", "IL2067:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        public static bool VerifyStableHashCode<T>(T obj)
        {
            // Check if we've already verified this type; use cached result if we have
            if (stableHashVerifications.TryGetValue(typeof(T), out bool checksOut))
            {
                // The cache key is the static type T, not the runtime type. Models passed as
                // object or as an interface therefore share one entry.
                return checksOut;
            }

            // The object is null or holds its default value
            if (EqualityComparer<T>.Default.Equals(obj, default(T)))
            {
                // Not cached, so the next non-default instance is still checked. A struct equal to
                // its default value also returns false here.
                return false;
            }

            // The clone is a new instance whose reference members are copied, except strings and
            // collections. An identity-based hash differs on it, while a value-based hash matches.
            try
            {
                // Deep Clone the object using reflection
                var clone = RecursivelyClone(obj);

                // Compare the hashcode between the original and its clone.
                // If they are identical, the hashcode is based on the object and not on its memory pointer.
                var cloneHasSameHashcode = obj.GetHashCode() == clone.GetHashCode();

                // If they are different, we want to log the culprits.
                if (!cloneHasSameHashcode)
                {
                    // Logging only; the verdict is already decided.
                    HashProperties(obj, clone);
                }

                // TryAdd keeps whichever result was stored first when two threads verify the same
                // type at once.
                stableHashVerifications.TryAdd(typeof(T), cloneHasSameHashcode);

                return cloneHasSameHashcode;
            }
            catch
            {
                // Any exception from cloning, hashing or logging counts as a pass and is cached,
                // so that type is never checked again.
                Logger.Verbose($"VerifyStableHashCode({typeof(T).FullName}) could not verify the model");

                // If we can't verify the hash code, assume our model is fine.
                // The developer will be responsible to handle his hash codes, as long as our code will have identified it.
                stableHashVerifications.TryAdd(typeof(T), true);
                return true;
            }
        }

        /// <summary>
        /// Recursively deep clone an object using reflection.
        /// Any property / field that is also an object is cloned recursively; collections are kept as they are.
        /// </summary>
        [UnconditionalSuppressMessage("Trimming", "IL2070:'this' argument does not satisfy 'DynamicallyAccessedMembersAttribute' in call to target method. The parameter of method does not have matching annotations.", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2075:'this' argument does not satisfy 'DynamicallyAccessedMembersAttribute' in call to target method. The return value of method does not have matching annotations.", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2072:Target parameter argument does not satisfy 'DynamicallyAccessedMembersAttribute' in call to target method. The return value of method does not have matching annotations.", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2067:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2087:Dynamic Access Detected", Justification = "Needs to dynamically list all properties and fields")]
        private static T RecursivelyClone<T>(T obj)
        {
            // Null members and objects already being cloned higher up are kept as they are.
            if (obj == null || (clonePath ??= new System.Collections.Generic.List<object>()).Any(o => ReferenceEquals(o, obj)))
            {
                return obj;
            }

            // MemberwiseClone copies the runtime type's whole state, private members included,
            // without needing a copy constructor.
            var cloneMethod = obj.GetType().GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);
            clonePath.Add(obj);

            try
            {
                var clone = (T)cloneMethod.Invoke(obj, null);

                // First, go through all properties of T
                foreach (var prop in GetAllProperties(clone))
                {
                    // Read-only properties keep the shallow value copied by MemberwiseClone.
                    if (prop.CanWrite)
                    {
                        // T's property is an ICloneable object.
                        if (IsCloneable(prop.PropertyType))
                        {
                            var cloneableProperty = (ICloneable) prop.GetValue(clone);
                            // A null ICloneable value stays null. A cloneable class member that is
                            // not a collection then also goes through the recursive branch below.
                            prop.SetValue(clone, cloneableProperty?.Clone() ?? prop.GetValue(clone));
                        }

                        // T's property is an object (but not a collection) that we must clone
                        if (!IsTypeACollection(prop.PropertyType) && (prop.PropertyType.IsClass || prop.PropertyType.IsInterface))
                        {
                            // We don't want to spend too much time cloning strings, assuming a string shouldn't have variable content.
                            if (!prop.PropertyType.Equals(typeof(string)))
                            {
                                // Strings and collections stay shared with the original, so their
                                // hash codes always match on both sides.
                                prop.SetValue(clone, RecursivelyClone(prop.GetValue(clone)));
                            }
                        }
                    }

                }

                // Not sure how relevant is cloning fields in our usecase.
                foreach (var field in GetAllFields(clone))
                {
                    // T's fields is an ICloneable object.
                    if (IsCloneable(field.FieldType))
                    {
                        // The fields come from every base class, private ones included.
                        // Auto-property backing fields are already excluded by GetAllFields.
                        var cloneableProperty = (ICloneable) field.GetValue(clone);
                        field.SetValue(clone, cloneableProperty?.Clone() ?? field.GetValue(clone));
                    }

                    // T's field is an object (but not a collection) that we must clone
                    if (!IsTypeACollection(field.FieldType) && (field.FieldType.IsClass || field.FieldType.IsInterface))
                    {
                        // We don't want to spend too much time cloning strings, assuming a string shouldn't have variable content.
                        if (!field.FieldType.Equals(typeof(string)))
                        {
                            field.SetValue(clone, RecursivelyClone(field.GetValue(clone)));
                        }
                    }
                }

                return clone;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                clonePath.RemoveAt(clonePath.Count - 1);
            }
        }


        // ReSharper disable once CyclomaticComplexity
        static bool IsTypeACollection(Type type)
        {
            // Strings are IEnumerable of char but are handled as plain values here.
            return (!typeof(string).Equals(type)) && typeof(IEnumerable).IsAssignableFrom(type);
        }

        static bool IsCloneable(Type type)
        {
            return typeof(ICloneable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Log slightly detailed diff when a hash code is not considered stable
        /// </summary>
        static void HashProperties<T>(T obj, T clone, string extra = "")
        {
            var type = typeof(T).Name;

            // Members are paired by position, which lines up because both sides share one runtime
            // type. Null values hash as 0, and each mismatch adds a line such as "---Item.Title:
            // 12 vs 34".
            var changedProperties = GetAllProperties(obj).Zip(GetAllProperties(clone),
                    (original, cloned) => ((p: original, hash: original.GetValue(obj)?.GetHashCode() ?? 0),
                        (p: cloned, hash: cloned.GetValue(clone)?.GetHashCode() ?? 0)))
                                                         .Where(tuple => tuple.Item1.hash != tuple.Item2.hash)
                                                         .Aggregate("", (xs, x) => $"{xs}---{type}.{extra}{x.Item1.p.Name}: {x.Item1.hash} vs {x.Item2.hash}\n");

            var changedFields = GetAllFields(obj).Zip(GetAllFields(clone),
                    (original, cloned) => ((f: original, hash: original.GetValue(obj)?.GetHashCode() ?? 0),
                        (f: cloned, hash: cloned.GetValue(clone)?.GetHashCode() ?? 0)))
                                                 .Where(tuple => tuple.Item1.hash != tuple.Item2.hash)
                                                 .Aggregate("", (xs, x) => $"{xs}---{type}.{extra}{x.Item1.f.Name}: {x.Item1.hash} vs {x.Item2.hash}\n");

            // An identity-based hash on the object itself shows no member difference, so in that
            // case nothing is logged.
            if (!(string.IsNullOrEmpty(changedProperties) && string.IsNullOrEmpty(changedFields)))
            {
                Logger.Verbose($"VerifyStableHashCode({typeof(T).FullName}) Failed");
            }

            if (!string.IsNullOrEmpty(changedProperties))
            {
                Logger.Verbose(changedProperties);
            }

            if (!string.IsNullOrEmpty(changedFields))
            {
                Logger.Verbose(changedFields);
            }
        }

        [UnconditionalSuppressMessage("Trimming", "IL2073:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2072:Target parameter argument does not satisfy 'DynamicallyAccessedMembersAttribute' in call to target method. The return value of method does not have matching annotations.", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2067:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        static PropertyInfo[] GetAllProperties<T>(T obj)
        {
            // Flattenize inheritance properties
            var bindingAttr = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var list = obj.GetType().GetProperties(bindingAttr).ToList();

            // Stops before object. The walk reaches private members declared on base classes,
            // which GetProperties on the derived type does not return.
            for (var baseType = obj.GetType().BaseType; baseType != null && !baseType.Equals(typeof(object)); baseType = baseType.BaseType)
            {
                list.AddRange(baseType.GetProperties(bindingAttr).ToList());
            }

            // Remove inheritance from the list; `GetProperties` and `GetType().BaseType` would both return them
            var retVal = new System.Collections.Generic.List<PropertyInfo>{};
            foreach (var prop in list)
            {
                // The first name wins, so a property redeclared in a derived class hides the base
                // one.
                if (!retVal.Any(p => p.Name == prop.Name))
                {
                    retVal.Add(prop);
                }
            }

            // Drops compiler-generated names.
            return retVal.Where(prop => !prop.Name.Contains(">k__BackingField")) // ignore autoprops info
                         .ToArray();
        }

        [UnconditionalSuppressMessage("Trimming", "IL2073:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2072:Target parameter argument does not satisfy 'DynamicallyAccessedMembersAttribute' in call to target method. The return value of method does not have matching annotations.", Justification = "Needs to dynamically list all properties and fields")]
        [UnconditionalSuppressMessage("Trimming", "IL2067:Call to 'System.Type.GetMethod(String, BindingFlags)' can not be statically analyzed", Justification = "Needs to dynamically list all properties and fields")]
        static FieldInfo[] GetAllFields<T>(T obj)
        {
            var bindingAttr = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var list = obj.GetType().GetFields(bindingAttr).ToList();

            // Same walk as GetAllProperties. A private base field sharing a name with a derived
            // field is dropped.
            for (var baseType = obj.GetType().BaseType; baseType != null && !baseType.Equals(typeof(object)); baseType = baseType.BaseType)
            {
                list.AddRange(baseType.GetFields(bindingAttr).ToList());
            }

            // Remove inheritance from the list; `GetFields` and `GetType().BaseType` would both return them
            var retVal = new System.Collections.Generic.List<FieldInfo>{};
            foreach (var prop in list)
            {
                if (!retVal.Any(p => p.Name == prop.Name))
                {
                    retVal.Add(prop);
                }
            }
            // With backing fields excluded, auto-property state is neither deep-cloned nor
            // compared through fields.
            return retVal.Where(prop => !prop.Name.Contains(">k__BackingField")) // ignore autoprops info
                         .ToArray();
        }
    }
}
