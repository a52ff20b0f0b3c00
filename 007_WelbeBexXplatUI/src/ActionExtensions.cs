/*
 * Turns a multi-parameter Action into a single-parameter Action<T> by fixing its leading
 * arguments, which lets the ArgumentPasser classes hand a configurator to ItemBinder.Create as a
 * plain Action<T>. Each overload returns a closure that captures the given values when Apply is
 * called and appends the caller's T as the last argument.
 */
using System;
namespace WelbeBex.Xplat.UI;

static class ActionExtensions
{
    /// <summary>
    /// For example, an action (a, t) applied with 5 becomes t =&gt; action(5, t), so calling it
    /// with x runs action(5, x).
    /// </summary>
    internal static Action<T> Apply<P1, T>(this Action<P1, T> action, P1 arg)
    {
        return t => action(arg, t);
    }
    
    internal static Action<T> Apply<P1, P2, T>(this Action<P1, P2, T> action, P1 arg1, P2 arg2)
    {
        return t => action(arg1, arg2, t);
    }
    
    internal static Action<T> Apply<P1, P2, P3, T>(this Action<P1, P2, P3, T> action, P1 arg1, P2 arg2, P3 arg3)
    {
        return t => action(arg1, arg2, arg3, t);
    }
    
    internal static Action<T> Apply<P1, P2, P3, P4, T>(this Action<P1, P2, P3, P4, T> action, P1 arg1, P2 arg2, P3 arg3, P4 arg4)
    {
        return t => action(arg1, arg2, arg3, arg4, t);
    }
    
    internal static Action<T> Apply<P1, P2, P3, P4, P5, T>(this Action<P1, P2, P3, P4, P5, T> action, P1 arg1, P2 arg2, P3 arg3, P4 arg4, P5 arg5)
    {
        return t => action(arg1, arg2, arg3, arg4, arg5, t);
    }
    
    internal static Action<T> Apply<P1, P2, P3, P4, P5, P6, T>(this Action<P1, P2, P3, P4, P5, P6, T> action, P1 arg1, P2 arg2, P3 arg3, P4 arg4, P5 arg5, P6 arg6)
    {
        return t => action(arg1, arg2, arg3, arg4, arg5, arg6, t);
    }
    
    internal static Action<T> Apply<P1, P2, P3, P4, P5, P6, P7, T>(this Action<P1, P2, P3, P4, P5, P6, P7, T> action, P1 arg1, P2 arg2, P3 arg3, P4 arg4, P5 arg5, P6 arg6, P7 arg7)
    {
        return t => action(arg1, arg2, arg3, arg4, arg5, arg6, arg7, t);
    }
    
    /// <summary>
    /// This is the highest-arity overload here, covering eight fixed arguments plus the item.
    /// </summary>
    internal static Action<T> Apply<P1, P2, P3, P4, P5, P6, P7, P8, T>(this Action<P1, P2, P3, P4, P5, P6, P7, P8, T> action, P1 arg1, P2 arg2, P3 arg3, P4 arg4, P5 arg5, P6 arg6, P7 arg7, P8 arg8)
    {
        return t => action(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, t);
    }
}
