using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// One transport-control row on the remote-control settings page, with a
    /// free-text binding to one or several player functions.
    /// </summary>
    public class TransportRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Identifier of the control.</summary>
        public string ControlId { get; set; }

        /// <summary>Translated display name.</summary>
        public string DisplayName { get; set; }

        /// <summary>The player control's function options.</summary>
        public List<string> FunctionChoices { get; set; }

        /// <summary>Fires after FunctionText changes.</summary>
        public Action<TransportRow> OnFunctionChanged;

        /// <summary>Function text -> description text.</summary>
        public Func<string, string> DescriptionProvider;

        /// <summary>Description for the current binding.</summary>
        public string FunctionDescription
        {
            get
            {
                // The provider is given the current text, which is null until FunctionText is
                // first set. Without a provider the description is empty.
                return DescriptionProvider != null
                    ? DescriptionProvider(m_FunctionText)
                    : "";
            }
        }

        private string m_FunctionText;
        public string FunctionText
        {
            get { return m_FunctionText; }
            set
            {
                // Only a real change raises events and runs the callback, so re-assigning the same
                // text from a binding does nothing. The comparison is ordinal, and null to ""
                // counts as a change.
                if (m_FunctionText != value)
                {
                    m_FunctionText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FunctionText"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FunctionDescription"));
                    // The callback runs last, so the handler sees the new FunctionText and the
                    // view already holds the new description.
                    OnFunctionChanged?.Invoke(this);
                }
            }
        }

        private bool m_Capturing;
        public bool Capturing
        {
            get { return m_Capturing; }
            // ControlDisplay depends on this flag, so it is raised on every assignment, changed or
            // not.
            set { m_Capturing = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ControlDisplay")); }
        }

        /// <summary>What the row's Control column shows: the remote prompt
        /// while capturing, the control's name otherwise.</summary>
        public string ControlDisplay
        {
            get
            {
                // Uses the same prompt resource and fallback text as the command rows.
                return m_Capturing
                    ? System.Windows.Application.Current.TryFindResource(
                        "DeviceInput_LearnPrompt") as string ?? "Touch a control..."
                    : DisplayName;
            }
        }
    }
}
