using ValvoZa.DW.MVP;
using Newtonsoft.Json;

namespace ValvoZa.DW.UI.Popups
{
    /// <summary>
    /// The popup that tells the user the registration page was opened in the browser and that the
    /// key is entered here once bought.
    /// </summary>
    public class RegisterNow
    {
        private const string Domain = "Popups";
        private const string RegisterNowModel = "RegisterNowModel";
        private const string SetMethod = "set";

        private static IMainView _view;

        public enum State
        {
            AskForRegistration
        }

        private class ViewModel
        {
            public State State;
            public bool Show;
        }

        public static void InitPage(IMainView view)
        {
            _view = view;
        }

        public static bool IsInitialized
        {
            get { return _view != null; }
        }

        /// <summary>
        /// Sets the popup's state; the page shows it only when show is true.
        /// </summary>
        public static void Load(State state, bool show)
        {
            _view.InvokeObjectMethodOnDomain(Domain, RegisterNowModel, SetMethod,
                JsonConvert.SerializeObject(new ViewModel { State = state, Show = show }));
        }
    }
}
