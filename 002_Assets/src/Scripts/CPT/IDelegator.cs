/*
 * Declares four obsolete callback types, each taking one response object of its own type, and an
 * interface that reports an outcome: ExecuteSuccess with no data or with a string-keyed dictionary
 * of values, or ExecuteError carrying an AmazonException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace com.amazon.device.iap.cpt
{
    /// <summary>
    /// The suppressed rule is about equality on value types, and its justification rests on the
    /// delegates being marked obsolete.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Marked obsolete; Will be removed soon")]
    [Obsolete] public delegate void PurchaseResponseDelegate(PurchaseResponse eventName);

    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Marked obsolete; Will be removed soon")]
    [Obsolete] public delegate void GetUserDataResponseDelegate(GetUserDataResponse eventName);

    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Marked obsolete; Will be removed soon")]
    [Obsolete] public delegate void GetProductDataResponseDelegate(GetProductDataResponse eventName);

    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Marked obsolete; Will be removed soon")]
    [Obsolete] public delegate void GetPurchaseUpdatesResponseDelegate(GetPurchaseUpdatesResponse eventName);

    public interface IDelegator
    {
        void ExecuteSuccess();
        void ExecuteSuccess(Dictionary<string, object> objDict);
        void ExecuteError(AmazonException e);
    }
}
