/*
 * Drives one tray notification page. The constructor creates the form; when the page loads, it
 * pushes JsonData to the ObjectName model on Domain through MethodName and then shows the form.
 * Button clicks from the page are routed to the subclass's ButtonClicked.
 */
using System;
using ValvoZa.DW.GUI.Forms;
using Newtonsoft.Json;

namespace ValvoZa.DW.Toasters
{
    /// <summary>
    /// Wraps one tray notification form; subclasses set ObjectName and JsonData before the page
    /// finishes loading.
    /// </summary>
    public abstract class BaseToaster
    {
        private TrayNotificationForm _toasterForm;

        protected string Domain = "Toasters";
        protected abstract void ButtonClicked(int button, string jsonData);
        protected string ObjectName;
        protected string MethodName = "set";
        protected string JsonData = "";

        protected BaseToaster(string pageToLoad, int width = 0, int height = 0)
        {
            _toasterForm = new TrayNotificationForm(pageToLoad, width, height);
            _toasterForm.OnPageLoad += () =>
            {
                _toasterForm.InvokeObjectMethodOnDomain(Domain, ObjectName, MethodName, JsonData);
                // Int32.MaxValue is passed as the stay time, the largest value the int parameter
                // allows, between the 800 show and 700 hide values.
                Show(800, Int32.MaxValue, 700);
            };
            _toasterForm.ButtonClickedEvent += ButtonClicked;
        }

        protected void Show(int timeToShow, int timeToStay, int timeToHide)
        {
            _toasterForm.Show(timeToShow, timeToStay, timeToHide);
        }

        public void Hide()
        {
            _toasterForm.Hide(false);
        }

        protected void InvokeJsMethod(string methodName, string json)
        {
            // Calls a method other than MethodName on the same model, for updates after the first
            // push.
            _toasterForm.InvokeObjectMethodOnDomain(Domain, ObjectName, methodName, json);
        }
    }
}
