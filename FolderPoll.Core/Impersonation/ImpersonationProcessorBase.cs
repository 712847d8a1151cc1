using NormeRex.Common;
using System;

namespace FolderPoll.Core.Impersonation
{
    /// <summary>
    /// Defines a base class for impersonation processors.
    /// </summary>
    public abstract class ImpersonationProcessorBase
    {
        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="settings">the specified impersonation settings</param>
        /// <param name="d">the delegate for the action to run</param>
        /// <param name="delegateParams">the delegate method's parameters</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        public abstract object ImpersonateFunction(ImpersonationSettings settings, 
            Delegate d, params object[] delegateParams);

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="d">the delegate for the action to run</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation or <c>null</c> for default impersonation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        /// <param name="delegateParams">the delegate method's parameters</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        protected abstract object ImpersonateFunction(Delegate d,
            FolderPollPoll poll,
            FolderPollAction? actionType,
            bool isPolledFolderAction = false,
            params object[] delegateParams);

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <typeparam name="TResult">the type of the return value</typeparam>
        /// <param name="func">the action to wrap</param>
        /// <param name="path">the path to run the function at</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        public TResult ImpersonateFunction<TResult>(Func<string, TResult> func,
            string path, 
            FolderPollPoll poll, 
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // delegateParams must list arguments in the delegate's own parameter order, so path is
            // the only entry here. isPolledFolderAction is passed explicitly because an optional
            // parameter placed before a params array has to be supplied before the array can be
            // reached. The cast unboxes the object result, so a null result with a value-type
            // TResult throws NullReferenceException.
            return (TResult)ImpersonateFunction(func, poll, actionType, isPolledFolderAction, path);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <typeparam name="T">the type of the first argument</typeparam>
        /// <typeparam name="TResult">the type of the return value</typeparam>
        /// <param name="func">the action to wrap</param>
        /// <param name="path">the path to run the function at</param>
        /// <param name="arg">the argument for the function</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        public TResult ImpersonateFunction<T, TResult>(Func<string, T, TResult> func,
            string path,
            T arg,
            FolderPollPoll poll,
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // Arguments follow the parameter order of Func<string, T, TResult>, with path first
            // and arg second. The cast to TResult has the same null rule as the single-argument
            // overload.
            return (TResult)ImpersonateFunction(func, poll, actionType, isPolledFolderAction, path, arg);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="action">the action to wrap</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        public void ImpersonateAction(
            Action action,
            FolderPollPoll poll, 
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // No delegateParams are passed, so the array is empty, which matches the parameterless
            // Action. The returned object is discarded because an Action has no result.
            object _ = ImpersonateFunction(action, poll, actionType, isPolledFolderAction);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="action">the action to wrap</param>
        /// <param name="path">the path to pass to the action</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        public void ImpersonateAction(
            Action<string> action, 
            string path, 
            FolderPollPoll poll,
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // path is the single argument, matching Action<string>.
            object _ = ImpersonateFunction(action, poll, actionType, isPolledFolderAction, path);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <typeparam name="T">the type of the first argument</typeparam>
        /// <param name="action">the action to wrap</param>
        /// <param name="path">the path to pass to the action</param>
        /// <param name="arg">the argument for the action</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        public void ImpersonateAction<T>(
            Action<string, T> action,
            string path,
            T arg,
            FolderPollPoll poll, 
            FolderPollAction? actionType, 
            bool isPolledFolderAction = false)
        {
            // The order must match Action<string, T>, with path first and arg second.
            object _ = ImpersonateFunction(action, poll, actionType, isPolledFolderAction, path, arg);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <typeparam name="T">the type of the first argument</typeparam>
        /// <typeparam name="T1">the type of the second argument</typeparam>
        /// <param name="action">the action to wrap</param>
        /// <param name="path">the path to pass to the action</param>
        /// <param name="arg">the first argument for the action</param>
        /// <param name="arg1">the second argument for the action</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        public void ImpersonateAction<T, T1>(
            Action<string, T, T1> action,
            string path,
            T arg,
            T1 arg1,
            FolderPollPoll poll, 
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // The order must match Action<string, T, T1>: path, then arg, then arg1.
            object _ = ImpersonateFunction(action, poll, actionType, isPolledFolderAction, path, arg, arg1);
        }

        /// <summary>
        /// Gets the impersonation settings for the given poll and operation.
        /// </summary>
        /// <param name="poll">the poll to get settings for</param>
        /// <param name="actionType">the operation to get settings for or <c>null</c> to get default impersonation</param>
        /// <param name="isPolledFolderAction">determines whether the action is a poll folder action</param>
        public abstract ImpersonationSettings GetImpersonationSettings(
            FolderPollPoll poll,
            FolderPollAction? actionType, 
            bool isPolledFolderAction = false);

        /// <summary>
        /// Invokes a method with impersonation.
        /// </summary>
        /// <typeparam name="TResult">the type of the result of the func</typeparam>
        /// <param name="settings">the impersonation settings to use</param>
        /// <param name="func">the method to wrap</param>
        /// <param name="path">the path to pass to the function</param>
        /// <returns>the function result within the impersonation context</returns>
        public TResult ImpersonateFunction<TResult>(ImpersonationSettings settings,
            Func<string, TResult> func, 
            string path)
        {
            // The cast to Delegate routes this call to the abstract settings-based overload. If
            // the Func type were kept, overload resolution would prefer this generic method
            // itself, and the call would recurse until the stack overflows. Here path becomes the
            // only element of delegateParams.
            return (TResult)ImpersonateFunction(settings, (Delegate)func, path);
        }
    }
}
