/*
 * Hand the outcome of asynchronous service calls to their completion handlers: the reply's result
 * array, plus the error, cancellation flag and caller state that AsyncCompletedEventArgs keeps.
 */
namespace DF.com.evrelix.data {
    using System;
    
    
    /// <remarks>Result of an asynchronous AddUpdateRecord call.</remarks>
    public partial class AddUpdateRecordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Holds the reply values in order; Result reads only element 0.
        /// </summary>
        private object[] results;
        
        internal AddUpdateRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Guid Result {
            get {
                // Throws instead of returning when the call failed or was cancelled, so handlers
                // should check Error and Cancelled first.
                this.RaiseExceptionIfNecessary();
                return ((System.Guid)(this.results[0]));
            }
        }
    }
    
    /// <remarks>Result of an asynchronous GetCalibrationCode call.</remarks>
    public partial class GetCalibrationCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCalibrationCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                // Applies the same guard, and a null reply element yields a null string.
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
