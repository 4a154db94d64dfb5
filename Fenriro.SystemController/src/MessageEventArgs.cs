using System;
using System.Collections.Generic;

using Fenriro.Common;

namespace Fenriro.SystemController
{
    /// <summary>
    /// Structure containing module name and error code. For use in MessageEventArgs
    /// </summary>
    public struct ModuleErrorStruct
    {
        /// <summary>
        /// A struct, so copies are independent. A default instance has a null name and error code
        /// zero.
        /// </summary>
        private string moduleName;
        private int errorCode;

        /// <summary>
        /// Name of errored module
        /// </summary>
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }
        
        /// <summary>
        /// Unique error number associated with this error
        /// </summary>
        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// Constructor - requires ModuleName and ErrorCode
        /// </summary>
        public ModuleErrorStruct(string _ModuleName, int _ErrorCode)
        {
            // A struct constructor must assign every field before the property setters can be
            // called.
            errorCode = 0;
            moduleName = "";

            ModuleName = _ModuleName;
            ErrorCode = _ErrorCode;
        }

        /// <summary>
        /// Constructor for a module name without an error code (0)
        /// </summary>
        public ModuleErrorStruct(string _ModuleName) : this(_ModuleName, 0)
        {
        }
    }

    /// <summary>
    /// This class carries and error message to the UI for a global error (for example no drive connected)
    /// or a module-specific error such as inaccessible module destination.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// One error number applies to every entry in ModuleErrors.
        /// </summary>
        private int errorNumber;
        /// <summary>
        /// Never null after construction unless the list constructor or ModuleErrors setter is
        /// given null.
        /// </summary>
        private List<ModuleErrorStruct> moduleErrors = new List<ModuleErrorStruct>();
        private string exception = "";
        private string extraInfo = "";
        private Definitions.MessageSeverity severity;

        /// <summary>
        /// Unique error number associated with this error
        /// </summary>
        public int ErrorNumber
        {
            get { return errorNumber; }
            set { errorNumber = value; }
        }

        /// <summary>
        ///  If one error applies to one module only.
        ///  Every error module name and error code associated with errors - set this if single module error
        /// </summary>
        public ModuleErrorStruct ModuleError
        {
            // Write-only. Setting it replaces every entry in ModuleErrors with this single one.
            set
            {
                moduleErrors.Clear();
                moduleErrors.Add(value);
            }
        }

        /// <summary>
        /// Every error carries module name and error code associated with errors
        /// </summary>
        public List<ModuleErrorStruct> ModuleErrors
        {
            get { return moduleErrors; }
            set { moduleErrors = value; }
        }

        /// <summary>
        /// Exception raised or empty if not applicable
        /// </summary>
        public string Exception
        {
            get { return exception; }
            set { exception = value; }
        }
        /// <summary>
        /// Optional
        /// </summary>
        public string ExtraInfo
        {
            get { return extraInfo; }
            set { extraInfo = value; }
        }
        /// <summary>
        /// Warning or Error
        /// </summary>
        public Definitions.MessageSeverity Severity
        {
            get { return severity; }
            set { severity = value; }
        }

        /// <summary>
        /// Constructor for single module error case
        /// </summary>
        public MessageEventArgs(int ErrorNumber, ModuleErrorStruct ModuleError, string Exception, string ExtraInfo, Definitions.MessageSeverity Severity)
        {
            this.ErrorNumber = ErrorNumber;
            this.ModuleError = ModuleError;
            this.Exception = Exception;
            this.ExtraInfo = ExtraInfo;
            this.Severity = Severity;
        }

        /// <summary>
        /// If multi-module error, pass a List of ModuleErrorStructs
        /// </summary>
        public MessageEventArgs(int ErrorNumber, List<ModuleErrorStruct> ModuleErrors, string Exception, string ExtraInfo, Definitions.MessageSeverity Severity)
        {
            this.ErrorNumber = ErrorNumber;
            // The caller's list is stored as is, not copied, so later changes to it show here.
            this.ModuleErrors = ModuleErrors;
            this.Exception = Exception;
            this.ExtraInfo = ExtraInfo;
            this.Severity = Severity;
        }
    }
}
