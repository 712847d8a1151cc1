using System;

namespace App.Notifications
{
    /// <summary>
    /// Keeps track of the notification controllers that are currently alive.
    /// </summary>
    internal interface IControllerRegistry
    {
        /// <summary>
        /// Registers a controller.
        /// </summary>
        /// <param name="manager">The controller to register.</param>
        void RegisterController(IDisposable manager);

        /// <summary>
        /// Unregisters a controller.
        /// </summary>
        /// <param name="manager">The controller to unregister.</param>
        void UnregisterController(IDisposable manager);
    }
}
