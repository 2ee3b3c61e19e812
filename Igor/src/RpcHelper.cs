/*
 * Coroutine helpers that wait on an Rpc. Each yields once per step while Ready is false, then
 * calls Check, which raises the Rpc's failure as an exception.
 */
using System;
using System.Collections;
using Igor;
using Exception = System.Exception;

public static class RpcHelper {
    /// <summary>
    /// Runs onFail with the exception and then rethrows it, so the failure still reaches whatever
    /// drives the coroutine.
    /// </summary>
    public static IEnumerator OnFail(this IRpc rpc, Action<Exception> onFail) {
        while (!rpc.Ready) {
            yield return 0;
        }
        try {
            rpc.Check();
        } catch(Exception e) {
            onFail(e);
            throw e;
        }
    }

    public static IEnumerator OnFail(this IRpc rpc, Action onFail) {
        return rpc.OnFail(e => onFail());
    }

    public static IEnumerator OnSuccess(this IRpc rpc, Action onSuccess) {
        while (!rpc.Ready) {
            yield return 0;
        }
        try {
            rpc.Check();
            onSuccess();
        } catch (Exception e) {
            throw e;
        }
    }

    /// <summary>
    /// Passes the Rpc back with its concrete type, so onSuccess can read results such as ServerTime
    /// without a cast.
    /// </summary>
    public static IEnumerator OnSuccess<R>(this R rpc, Action<R> onSuccess) where R : IRpc {
        while (!rpc.Ready) {
            yield return 0;
        }
        try {
            rpc.Check();
            onSuccess(rpc);
        } catch (Exception e) {
            throw e;
        }
    }

    public static IEnumerator Track(this IRpc rpc) {
        while (!rpc.Ready) {
            yield return 0;
        }
        try {
            rpc.Check();
        } catch (Exception e) {
            throw e;
        }
    }

    /// <summary>
    /// Unlike the others, does not rethrow: a failure goes only to onFail, and is dropped when
    /// onFail is null.
    /// </summary>
    public static IEnumerator OnRespond(this IRpc rpc, Action onSuccess, Action<Exception> onFail = null) {
        while (!rpc.Ready) {
            yield return 0;
        }
        try {
            rpc.Check();
            if(onSuccess != null) {
                onSuccess();
            }
        } catch (Exception e) {
            if (onFail != null) {
                onFail(e);
            }
        }
    }
}
