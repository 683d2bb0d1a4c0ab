/*
 * Backs a plain two-button dialog: OK and Cancel close the screen through Caliburn.Micro's
 * TryClose with a true or false dialog result, and LanguageResources exposes the shared localized
 * strings to the view.
 */
using Caliburn.Micro;
using System;
using System.Windows;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    class DialogViewModel : Screen
    {
        public LanguageResourcesManager LanguageResources
        {
            get { return LanguageResourcesManager.Instance; }
        }

        public void OK()
        {
            try
            {
                TryClose(true);
            }
            catch (Exception ex)
            {
                HandleInvalidOperationException(ex);
            }
        }

        public void Cancel()
        {
            try
            {
                TryClose(false);
            }
            catch (Exception ex)
            {
                HandleInvalidOperationException(ex);
            }
        }

        /// <summary>
        /// When the caught exception wraps an InvalidOperationException, that inner exception is
        /// rethrown instead; any other exception is rethrown as it is.
        /// </summary>
        private void HandleInvalidOperationException(Exception ex)
        {
            if (ex.InnerException is InvalidOperationException)
                throw ex.InnerException;
            else
                throw ex;
        }
    }
}
