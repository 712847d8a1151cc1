using System;
using App.Notifications;
using NormeRex.PlugIns.Notifications;

namespace NormeRex.Desktop.Notifications
{
    /// <summary>
    /// Responsible for creating instances of <see cref="IPopupController{T}"/>.
    /// </summary>
    public class PopupControllerFactory : IPopupControllerFactory
    {
        /// <summary>
        /// Initiates a new instance of <see cref="PopupControllerFactory"/>.
        /// </summary>
        public PopupControllerFactory()
        {
        }

        /// <summary>
        /// Create an <see cref="IPopupController{T}"/> using the supplied popup factory.
        /// </summary>
        /// <typeparam name="T">The type of popup the controller can manage.</typeparam>
        public IPopupController<T> Create<T>(Func<T> popupFactory) where T : IPopup => new ThreadedPopupController<T>(popupFactory);
    }
}
