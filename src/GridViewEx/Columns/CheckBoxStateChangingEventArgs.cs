/*
 * Carries a checkbox state change to handlers: the current state, a proposed new state and a
 * Cancel flag they may set. The constructor fills only the current state, so NewState holds the
 * enum's default of 0 and Cancel stays false until someone sets them.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace EvteTo.CustomControls.GridViewEx.Columns {
    public class CheckBoxStateChangingEventArgs : EventArgs {
        // Methods
        public CheckBoxStateChangingEventArgs(CheckBoxState state) {
            this.mCurrentState = state;
        }

        // Properties
        public bool Cancel {
            get {
                return this.mCancel;
            }
            set {
                this.mCancel = value;
            }
        }

        public CheckBoxState CurrentState {
            get {
                return this.mCurrentState;
            }
            set {
                this.mCurrentState = value;
            }
        }

        public CheckBoxState NewState {
            get {
                return this.mNewState;
            }
            set {
                this.mNewState = value;
            }
        }

        // Fields
        private bool mCancel;
        private CheckBoxState mCurrentState;
        private CheckBoxState mNewState;
    }
}
