/*
 * Decides which actions and toolbar buttons the system controller allows for each module and
 * submits pending module changes to the masters. CheckModuleLogic is the gate: callers pass an
 * operation name and a module name, and it checks the global status list (xStatus), the global
 * status and the Doing* batch flags. It returns false with a numeric reason code when the
 * operation is refused. The public entry points first stage their edits in NewMaster and mark
 * per-module Actions. Submit then sends everything through XMLMasterSendReceive, turns missing
 * answers into error codes, clears the batch flags and resets every NewMaster module Action to
 * Idle.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Forms;

using Microsoft.Win32;

using Fenriro.Common;
using static Fenriro.Common.Definitions;

namespace Fenriro.SystemController
{
        public partial class SystemController : ISystemController
        {
            #region Public_External_Methods

            // Submit changes
            private bool Submit(Timeouts PassedTimeout, out MessageEventArgs ReturnMessage)
            {
                // Returns true when the submit did not fully succeed and false only when every
                // module answered. Callers therefore map true to ReturnResult.Exception.
                // ReturnMessage stays null on success, and also when XMLMasterSendReceive returns
                // a state other than 0, 1 or 2. In every other failure case it carries a Serious
                // message with a 94xx code.
                LOG("Submitting...");

                ReturnMessage = null;
                SortedList<string, int> MasterArray;
                string TimeoutModuleName;

                try
                {
                    // This instance is replaced by the out argument of XMLMasterSendReceive. It
                    // only matters if that call throws, and then the catch block does not read it.
                    MasterArray = new SortedList<string, int>();

                    // Post updates to masters
                    LOG("XML Master Send Receive");
                    // The code handles three states. State 0 means answers came back and are
                    // checked per module below. State 1 gives code 9400 and state 2 gives code
                    // 9401. Any other value falls through to the final return true with
                    // ReturnMessage left null.
                    int ReturnState = XMLMasterSendReceive(PassedTimeout, out MasterArray, out TimeoutModuleName);

                    // The batch flags are cleared as soon as send/receive returns, whatever the
                    // state, so CheckModuleLogic stops refusing operations with 9007. If
                    // XMLMasterSendReceive throws, these lines are skipped and the flags stay set.
                    // Only the finally block's Idle reset still runs in that case.
                    DoingRemovals = false;
                    DoingChanges = false;
                    DoingAdditions = false;
                    DoingStartSnapshot = false;
                    ModifyModuleDetailsPending = false;


                    if (ReturnState == 0)
                    {
                        // Check for errors in the returned messages
                        bool ErrorAnswerExist = false;
                        List<ModuleErrorStruct> ModuleErrorList = new List<ModuleErrorStruct>();
                        // Only modules that ContainedInResult does not find in MasterArray are
                        // examined. A module with no answer is an error only if it still had real
                        // work queued in its Action.
                        foreach (XMLModule x in GetModuleList())
                        {
                            if (!ContainedInResult(x.ModuleName, MasterArray))
                            {
                                // Idle, RollbackCompleted, RollbackFailed, AbortedOperation and
                                // BackupRestore need no answer and are skipped. Every other Action
                                // maps to its own code. For example, a module left at AddRemovable
                                // by SubmitNewXMLMaster that got no answer adds (name, 9601).
                                switch (x.Action)
                                {
                                    case ModuleActions.Idle:
                                        break;

                                    case ModuleActions.RollbackCompleted:
                                        break;

                                    case ModuleActions.RollbackFailed:
                                        break;

                                    case ModuleActions.AbortedOperation:
                                        break;

                                    case ModuleActions.BackupRestore:
                                        break;

                                    case ModuleActions.AddModule:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9600));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9600)");

                                        break;

                                    case ModuleActions.AddRemovable:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9601));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9601)");

                                        break;

                                    case ModuleActions.AddLock:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9602));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9602)");

                                        break;

                                    case ModuleActions.ModifyModule:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9603));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9603)");

                                        break;

                                    // Renames of a module and of a lock share code 9604, so the
                                    // error list cannot tell them apart.
                                    case ModuleActions.RenameModule:
                                    case ModuleActions.RenameLock:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9604));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9604)");
                                        break;

                                    // Removals of a module and of a lock share code 9605.
                                    case ModuleActions.RemoveModule:
                                    case ModuleActions.RemoveLock:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9605));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9605)");
                                        break;

                                    case ModuleActions.RetryPending:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9607));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9607)");
                                        break;

                                    case ModuleActions.AssignFrequency:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9611));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9611)");
                                        break;

                                    // Any Action not listed above, including values added to
                                    // ModuleActions later, becomes 9610. Because of this, a new
                                    // action counts as an error until it gets its own case.
                                    default:
                                        ModuleErrorList.Add(new ModuleErrorStruct(x.ModuleName, 9610));
                                        ErrorAnswerExist = true;
                                        LOG("Submit errors found (9610)");
                                        break;
                                }
                            }
                        }
                        // All per-module codes are collected first and then reported as one 9402
                        // message that carries the whole list. For example, two unanswered
                        // modules, one AddModule and one RetryPending, give 9402 with [(A, 9600),
                        // (B, 9607)].
                        if (ErrorAnswerExist)
                        {
                            LOG("Submit errors found (9402)");
                            ReturnMessage = new MessageEventArgs(9402, ModuleErrorList, "", "", MessageSeverity.Serious);
                            return true;
                        }
                        else
                        {
                            // This is the only path that returns false. The finally block below
                            // still runs first and idles every NewMaster module.
                            return false;
                        }


                    }
                    else if (ReturnState == 1)
                    {
                        // State 1 produces 9400 with an empty ModuleErrorStruct, since no single
                        // module is blamed.
                        LOG("Submit errors (9400)");
                        ReturnMessage = new MessageEventArgs(9400, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Serious);
                    }
                    else if (ReturnState == 2)
                    {
                        // State 2 produces 9401, again with no module named.
                        LOG("Submit errors (9401)");
                        ReturnMessage = new MessageEventArgs(9401, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Serious);
                    }
                }
                catch (Exception e)
                {
                    // Any exception in send/receive or result checking becomes 9403. The exception
                    // message and stack trace go into the message's text field, so the caller gets
                    // a message instead of an exception.
                    LOG("SUBMIT EXCEPTION: " + e.Message + ": " + e.StackTrace);
                    ReturnMessage = new MessageEventArgs(9403, new ModuleErrorStruct("", 0), e.Message + " " + e.StackTrace, "", MessageSeverity.Serious);
                }
                finally
                {
                    // This runs on every exit, including success, error returns and exceptions. It
                    // resets the Actions of NewMaster's modules, not of the list returned by
                    // GetModuleList. The next submit therefore starts from Idle unless callers
                    // mark modules again.
                    foreach (XMLModule x in NewMaster.ModuleList)
                    {
                        x.Action = ModuleActions.Idle;
                    }
                }
                // This is reached after states 1, 2 or any unknown state, and after a caught
                // exception.
                return true;
            }
            

            /// <summary>
            /// Builds the buttons for one module from its entry in xStatus.StatusList. The choice
            /// depends on its Status and PendingStatus, and on AllowBackupButton,
            /// AllowRestoreButton and IsAnyModuleBusy. Every matched module gets DETAILS and HELP
            /// first. An unknown name gives an empty list. An exception is logged, and the buttons
            /// added so far are returned.
            /// </summary>
            public List<ModuleButtons> AllowedButtons(string ModuleName)
            {
                List<ModuleButtons> BL = new List<ModuleButtons>();
                try
                {
                    // Only the first entry with this name counts, because every switch branch
                    // returns.
                    foreach (XMLStatusModule x in xStatus.StatusList)
                    {
                        if (x.ModuleName == ModuleName)
                        {
                            BL.Add(ModuleButtons.DETAILSButton);
                            BL.Add(ModuleButtons.HELPButton);
                            switch (x.Status)
                            {
                                case Status.Stopped:
                                    BL.Add(ModuleButtons.STARTButton);
                                    // For a stopped module, STOP, BACKUP and STARTSNAPSHOT appear
                                    // together. They need backup to be allowed, the module not in
                                    // InPreparation or Thawing, and no module anywhere busy. If
                                    // any one of these fails, all three are left out.
                                    if (AllowBackupButton(x.ModuleName) && x.PendingStatus != PendingStatus.InPreparation && x.PendingStatus != PendingStatus.Thawing && !IsAnyModuleBusy())
                                    {
                                        BL.Add(ModuleButtons.STOPButton);
                                        BL.Add(ModuleButtons.BACKUPButton);
                                        BL.Add(ModuleButtons.STARTSNAPSHOTButton);
                                    }
                                    if (AllowRestoreButton(x.ModuleName))
                                    {
                                        BL.Add(ModuleButtons.RESTOREButton);
                                    }
                                    BL.Add(ModuleButtons.REMOVEButton);
                                    // RETRY is offered while preparation or thawing is in
                                    // progress, and ABORTPREP only while Awaiting. The two are
                                    // never offered together.
                                    if (x.PendingStatus == PendingStatus.InPreparation || x.PendingStatus == PendingStatus.Thawing)
                                    {
                                        BL.Add(ModuleButtons.RETRYButton);
                                    }
                                    else if (x.PendingStatus == PendingStatus.Awaiting)
                                    {
                                        BL.Add(ModuleButtons.ABORTPREPButton);
                                    }

                                    return BL;
                                // A module in Backup always gets START, STOP, REVERT and REMOVE.
                                // BACKUP itself depends only on AllowBackupButton and the pending
                                // state. Unlike the Stopped case, no IsAnyModuleBusy check is made
                                // here.
                                case Status.Backup:
                                    BL.Add(ModuleButtons.STARTButton);
                                    BL.Add(ModuleButtons.STOPButton);
                                    if (AllowBackupButton(x.ModuleName) && x.PendingStatus != PendingStatus.InPreparation && x.PendingStatus != PendingStatus.Thawing)
                                    {
                                        BL.Add(ModuleButtons.BACKUPButton);
                                    }
                                    if (AllowRestoreButton(x.ModuleName))
                                    {
                                        BL.Add(ModuleButtons.RESTOREButton);
                                    }
                                    BL.Add(ModuleButtons.REVERTButton);
                                    BL.Add(ModuleButtons.REMOVEButton);
                                    if (x.PendingStatus == PendingStatus.InPreparation || x.PendingStatus == PendingStatus.Thawing)
                                    {
                                        BL.Add(ModuleButtons.RETRYButton);
                                    }
                                    else if (x.PendingStatus == PendingStatus.Awaiting)
                                    {
                                        BL.Add(ModuleButtons.ABORTPREPButton);
                                    }
                                    return BL;
                                // Abort offers START, ABORT, REMOVE and ABORTSNAPSHOT without
                                // conditions. STARTSNAPSHOT is gated only by AllowBackupButton.
                                case Status.Abort:
                                    BL.Add(ModuleButtons.STARTButton);
                                    BL.Add(ModuleButtons.ABORTBUTTON);
                                    BL.Add(ModuleButtons.REMOVEButton);
                                    if (AllowBackupButton(x.ModuleName))
                                    {
                                        BL.Add(ModuleButtons.STARTSNAPSHOTButton);
                                    }
                                    BL.Add(ModuleButtons.ABORTSNAPSHOTButton);
                                    return BL;
                                // In these in-progress states the module can only be viewed, so
                                // VIEW is added after DETAILS and HELP.
                                case Status.BackupPending:
                                case Status.Checking:
                                case Status.Removing:
                                case Status.Pending:
                                case Status.Awaiting:
                                case Status.Creating:
                                    BL.Add(ModuleButtons.VIEWBUTTON);
                                    return BL;
                                // While thawing or restoring, only DETAILS and HELP are returned.
                                case Status.Thawing:
                                case Status.Restoring:
                                    return BL;
                                // RestorePending adds only ABORTRESTORE, which matches the
                                // AbortRestore rule in CheckModuleLogic.
                                case Status.RestorePending:
                                    BL.Add(ModuleButtons.ABORTRESTOREButton);
                                    return BL;
                                // Any other Status, such as Aborting or Disabled, gets only
                                // DETAILS and HELP.
                                default:
                                    return BL;
                            }
                        }
                    }
                    return BL;
                }
                catch (Exception e)
                {
                    // The list is not cleared here, so a failure inside AllowBackupButton or a
                    // similar call can return a partial set.
                    LOG("Exception in Allowed Buttons: " + e.Message + ": " + e.StackTrace);
                }
                return BL;
            }


            /// <summary>
            /// Returns true when Operation may proceed and false with a code in Reason when it may
            /// not. Operation names match the calling method names. ModifyHardwareDetails, for
            /// example, passes MethodBase.GetCurrentMethod().Name, so renaming such a method sends
            /// it to the default case and it is refused with 9008. ModuleName is used only by the
            /// per-module operations.
            /// </summary>
            public bool CheckModuleLogic(string Operation, string ModuleName, out int Reason)
            {
                Reason = 0;
               
                // While any module is Restoring, every operation is refused with 9024, including
                // unknown ones. This test comes before the switch, so it takes priority over all
                // other reasons.
                foreach (XMLStatusModule XSM in xStatus.StatusList)
                {
                    if (XSM.Status == Status.Restoring)
                    {
                        Reason = 9024;
                        return false;
                    }
                }

                // Each case runs its tests in a fixed order and returns at the first failure. The
                // reported code is therefore the first rule broken, not all of them.
                switch (Operation)
                {
                    // Global configuration changes need all four batch flags clear and a global
                    // status that is neither CriticalError nor RestorePending. Every module must
                    // then pass State1 and have no preparation or thaw in progress.
                    case "ModifyHardwareDetails":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.CriticalError)
                        {
                            Reason = 9010;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.RestorePending)
                        {
                            Reason = 9027;
                            return false;
                        }

                        // Every module is checked, not just one. A single module failing State1
                        // gives 9000 and refuses the whole change.
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9000;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9011;
                                return false;
                            }
                        }
                        return true;
                    // Uses the same chain and codes as ModifyHardwareDetails: 9007, 9010, 9027,
                    // 9000 and 9011.
                    case "ModifyRedundancyDetails":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.CriticalError)
                        {
                            Reason = 9010;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.RestorePending)
                        {
                            Reason = 9027;
                            return false;
                        }

                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9000;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9011;
                                return false;
                            }
                        }
                        return true;
                    // Uses the same chain and codes as ModifyHardwareDetails.
                    case "ModifyRedundancyFrequency":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        if (xStatus.GlobalStatus == GlobalStatus.CriticalError)
                        {
                            Reason = 9010;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.RestorePending)
                        {
                            Reason = 9027;
                            return false;
                        }

                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9000;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9011;
                                return false;
                            }
                        }
                        return true;
                    // Uses the same chain and codes as ModifyHardwareDetails.
                    case "SyncToMirrorDrive":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        if (xStatus.GlobalStatus == GlobalStatus.CriticalError)
                        {
                            Reason = 9010;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.RestorePending)
                        {
                            Reason = 9027;
                            return false;
                        }

                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9000;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9011;
                                return false;
                            }
                        }
                        return true;
                    // This follows the same checks as the cases above. The difference is that both
                    // per-module failures, State1 and preparation/thaw, report the single code
                    // 9026.
                    case "UpdatePermissions":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        if (xStatus.GlobalStatus == GlobalStatus.CriticalError)
                        {
                            Reason = 9010;
                            return false;
                        }

                        if (xStatus.GlobalStatus == GlobalStatus.RestorePending)
                        {
                            Reason = 9027;
                            return false;
                        }

                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9026;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9026;
                                return false;
                            }
                        }
                        return true;
                    // DoingChanges is not tested here, so module details can be modified again
                    // while a change batch is pending. No global status check is made either.
                    // Module failures report 9002 and 9012 instead of 9000 and 9011.
                    case "ModifyModuleDetails":
                        if (DoingRemovals || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (!State1(XSM.Status))
                            {
                                Reason = 9002;
                                return false;
                            }

                            if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                            {
                                Reason = 9012;
                                return false;
                            }
                        }
                        return true;
                    // Adding is refused only by removals, changes or a start snapshot.
                    // DoingAdditions is not tested, so several additions can be queued in one
                    // batch. No module state is inspected.
                    case "AddModule":
                        if (DoingRemovals || DoingChanges || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        return true;
                    // A module can be renamed only while it is in Abort. Any other state of the
                    // named module gives 9018.
                    case "RenameModule":
                        if (DoingChanges || DoingAdditions || DoingRemovals || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status != Status.Abort)
                                {
                                    Reason = 9018;
                                    return false;
                                }
                                return true;
                            }
                        }
                        // When no status entry has this name, Reason is set to 9001 but the result
                        // is true. A caller that tests only the bool will proceed. The same
                        // pattern ends every per-module case below.
                        Reason = 9001;
                        return true;
                    // DoingRemovals is not tested, so several removals can be batched. The module
                    // must be Stopped, Abort or Aborting, or 9025 is returned.
                    case "RemoveModule":
                        if (DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status != Status.Stopped && XSM.Status != Status.Abort && XSM.Status != Status.Aborting)
                                {
                                    Reason = 9025;
                                    return false;
                                }
                                return true;
                            }
                        }
                        Reason = 9001;
                        return true;
                    // DoingStartSnapshot is not tested here, unlike most cases. Only removals,
                    // changes or additions in progress block a start snapshot.
                    case "StartSnapshot":
                        if (DoingRemovals || DoingChanges || DoingAdditions)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                // Abort is checked before State1, so an aborted module always
                                // reports 9003, whatever State1 says about Abort.
                                if (XSM.Status == Status.Abort)
                                {
                                    Reason = 9003;
                                    return false;
                                }

                                if (!State1(XSM.Status))
                                {
                                    Reason = 9002;
                                    return false;
                                }

                                if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                                {
                                    Reason = 9013;
                                    return false;
                                }
                                return true;
                            }
                        }
                        Reason = 9001;
                        return true;
                    case "StartModule":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                // A folder can only be started from Abort or Disabled (as the engine
                                // reports a stopped folder); every other state gives 9004.
                                if (XSM.Status != Status.Abort && XSM.Status != Status.Disabled)
                                {
                                    Reason = 9004;
                                    return false;
                                }
                                return true;
                            }
                        }
                        Reason = 9001;
                        return true;
                    // The order matches StartSnapshot: Abort gives 9005 before the general State1
                    // test gives 9002.
                    case "StopModule":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status == Status.Abort)
                                {
                                    Reason = 9005;
                                    return false;
                                }

                                if (!State1(XSM.Status))
                                {
                                    Reason = 9002;
                                    return false;
                                }
                                
                                return true;
                            }
                        }
                        Reason = 9001;
                        return true;
                    // The module must be in a state that State2 accepts, or 9006 is returned. No
                    // other condition is checked.
                    case "AbortModule":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (State2(XSM.Status))
                                {
                                    return true;
                                }
                                else
                                {
                                    Reason = 9006;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // Preparation can be aborted only while the module is in Backup. This is the
                    // same place where AllowedButtons can offer ABORTPREP.
                    case "AbortPreparation":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status == Status.Backup)
                                {
                                    return true;
                                }
                                else
                                {
                                    Reason = 9006;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // A cancel needs a pending state of Awaiting, InPreparation or Thawing, or
                    // 9014 is returned. The Status is then checked next: Stopped and Backup pass,
                    // Abort gives 9003, and anything else gives 9002.
                    case "CancelPending":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.PendingStatus == PendingStatus.Awaiting || XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                                {
                                    if (XSM.Status == Status.Stopped || XSM.Status == Status.Backup)
                                    {
                                        return true;
                                    }
                                    else if(XSM.Status == Status.Abort)
                                    {
                                        Reason = 9003;
                                        return false;
                                    }
                                    else
                                    {
                                        Reason = 9002;
                                        return false;
                                    }
                                }
                                else
                                {
                                    Reason = 9014;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // Revert is allowed only from Stopped or Abort. Every other Status gives 9002.
                    case "RevertSnapshot":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status == Status.Stopped || XSM.Status == Status.Abort)
                                {
                                    return true;
                                }
                                else
                                {
                                    Reason = 9002;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // Log cleaning needs the named module to pass State1, or 9002 is returned.
                    case "CleanLogFile":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (State1(XSM.Status))
                                {
                                    return true;
                                }
                                else
                                {
                                    Reason = 9002;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // Restore uses its own codes. A State1 failure gives 9015, and a preparation
                    // or thaw in progress gives 9016.
                    case "RestoreModule":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (!State1(XSM.Status))
                                {
                                    Reason = 9015;
                                    return false;
                                }
                                if (XSM.PendingStatus == PendingStatus.InPreparation || XSM.PendingStatus == PendingStatus.Thawing)
                                {
                                    Reason = 9016;
                                    return false;
                                }
                                return true;
                            }
                        }
                        Reason = 9001;
                        return true;
                    // An abort of a restore is accepted only while the module is RestorePending.
                    // Otherwise 9006 is returned.
                    case "AbortRestore":
                        if (DoingRemovals || DoingChanges || DoingAdditions || DoingStartSnapshot)
                        {
                            Reason = 9007;
                            return false;
                        }
                        foreach (XMLStatusModule XSM in xStatus.StatusList)
                        {
                            if (XSM.ModuleName == ModuleName)
                            {
                                if (XSM.Status == Status.RestorePending)
                                {
                                    return true;
                                }
                                else
                                {
                                    Reason = 9006;
                                    return false;
                                }
                            }
                        }
                        Reason = 9001;
                        return true;
                    // Unrecognised operation names, including a renamed calling method, are
                    // refused with 9008.
                    default:
                        Reason = 9008;
                        return false;
                }
            }
            

            /// <summary>
            /// Replaces the whole master configuration with xMaster. Every module in NewMaster is
            /// then marked AddRemovable, and the result is submitted with the relaxed timeout. It
            /// returns Success only when Submit reports no failure.
            /// </summary>
            public ReturnResult SubmitNewXMLMaster(XMLMaster xMaster, bool Temporary, out MessageEventArgs ReturnMessage)
            {
                LOG("Submit New XML Master");

                ReturnMessage = null;

                // This sets the flag on the caller's object before it is cloned. When Temporary is
                // true, the caller's ScheduleList is also replaced by an empty list.
                xMaster.TemporaryFileForRestore = Temporary;
                if (Temporary)
                {
                    xMaster.ScheduleList = new List<ScheduleSettings>();
                }

                // xMaster and NewMaster are both passed by ref to XMLMaster.Clone. Everything
                // after this line works on NewMaster.
                XMLMaster.Clone(ref xMaster, ref NewMaster);

                // Each module is marked AddRemovable. A module that then gets no answer is
                // reported by Submit as 9601.
                foreach (XMLModule XM in NewMaster.ModuleList)
                {
                    XM.Action = ModuleActions.AddRemovable;
                }



                // Submit returns true on failure, so the true branch maps to Exception with
                // ReturnMessage already filled in.
                if (Submit(Timeouts.Relaxed, out ReturnMessage))
                {
                    return ReturnResult.Exception;
                }
                else
                {
                    return ReturnResult.Success;
                }
            }


            /// <summary>
            /// Stores new backup device settings in NewMaster after CheckModuleLogic allows it. It
            /// marks modules for re-adding when CheckHardwareChange returns false, then submits
            /// with the fast timeout. After a successful submit, it refreshes the chosen drive and
            /// calls BackupXMLMaster.
            /// </summary>
            public ReturnResult ModifyHardwareDetails(string ProcessID, string ProcessName, string CustomRootPath, 
                bool DeviceIsUSB, bool DeviceIsNAS, string UNCBackupPath, LogicalDrive LogicalDrive, int ReservedSpace, out MessageEventArgs ReturnMessage)
            {
                LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name);

                ReturnMessage = null;

                int Reason;
                // The current method name is the Operation key, so it must stay equal to the case
                // label in CheckModuleLogic. A null ModuleName is passed because only global rules
                // apply here.
                if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, null, out Reason))
                {
                    ReturnMessage = new MessageEventArgs(Reason, new ModuleErrorStruct("",0), "", "", MessageSeverity.Serious);
                    return ReturnResult.Exception;
                }

                // These five fields are always overwritten. The device fields below change only
                // when a UNC path or a drive is supplied.
                NewMaster.ProcessID = ProcessID;
                NewMaster.ProcessName = ProcessName;
                NewMaster.DestinationFolder = CustomRootPath;
                NewMaster.DeviceSpace = ReservedSpace;
                NewMaster.DeviceIsUSB = DeviceIsUSB;
                // A non-empty UNC path takes priority over LogicalDrive. The device is then marked
                // NAS regardless of the DeviceIsNAS argument, and DeviceID and DeviceUNC keep
                // their earlier values. If neither a UNC path nor a drive is given, all device
                // fields stay as they were.
                if (UNCBackupPath != null && UNCBackupPath != "")
                {
                    NewMaster.UNCBackupPath = UNCBackupPath;
                    NewMaster.DeviceName = UNCBackupPath;
                    NewMaster.DeviceIsNAS = true;
                }
                else if (LogicalDrive != null)
                {
                    // The volume serial number is stored first. It is cleared again below only
                    // when a remote disk resolves to a UNC path.
                    NewMaster.DeviceID = LogicalDrive.VolumeSerialNumber;
                    if (LogicalDrive.DriveTypeID == DriveTypes.RemoteDisk)
                    {
                        // For a mapped remote disk, the UNC path from GetUNCPath is preferred. If
                        // one is found, the drive is stored as a NAS path, with DeviceID set to
                        // empty.
                        NewMaster.DeviceUNC = Common.Hardware.Pathing.GetUNCPath(LogicalDrive);
                        if (NewMaster.DeviceUNC != null && NewMaster.DeviceUNC != "")
                        {
                            NewMaster.UNCBackupPath = NewMaster.DeviceUNC;
                            NewMaster.DeviceName = NewMaster.DeviceUNC;
                            NewMaster.DeviceIsNAS = true;
                            NewMaster.DeviceID = "";
                        }
                        else
                        {
                            // If no UNC path is found, the drive is stored like a local one. For
                            // example, DeviceID "E:" with VolumeName "Backup" gives the DeviceName
                            // "E: Backup (<DriveType>)".
                            NewMaster.DeviceUNC = "";
                            NewMaster.UNCBackupPath = "";
                            NewMaster.DeviceName = LogicalDrive.DeviceID + " " + LogicalDrive.VolumeName + " (" + LogicalDrive.DriveType + ")";
                            NewMaster.DeviceIsNAS = DeviceIsNAS;
                        }
                    }
                    else
                    {
                        NewMaster.DeviceUNC = "";
                        NewMaster.UNCBackupPath = "";
                        NewMaster.DeviceName = LogicalDrive.DeviceID + " " + LogicalDrive.VolumeName + " (" + LogicalDrive.DriveType + ")";
                        NewMaster.DeviceIsNAS = DeviceIsNAS;
                    }
                }

                // When CheckHardwareChange returns false, each module's Action is set so that the
                // next Submit re-sends the modules.
                if (!CheckHardwareChange())
                {
                    // The loop runs over xMaster.ModuleList.Count. It indexes xStatus.StatusList
                    // and NewMaster.ModuleList by the same position, so all three lists must be in
                    // the same order and have at least that many entries. Aborted modules stay
                    // Idle and every other module becomes AddModule.
                    for (int x = 0; x < xMaster.ModuleList.Count; x++)
                    {
                        if (xStatus.StatusList[x].Status != Status.Abort)
                        {
                            NewMaster.ModuleList[x].Action = ModuleActions.AddModule;
                        }
                        else
                        {
                            NewMaster.ModuleList[x].Action = ModuleActions.Idle;
                        }
                    }
                }
                else
                {
                    // This branch resets xMaster's modules, not NewMaster's, and holds
                    // ModuleListLock while doing it.
                    lock (ModuleListLock)
                    {
                        foreach (XMLModule XM in xMaster.ModuleList)
                        {
                            XM.Action = ModuleActions.Idle;
                        }
                    }
                }

                // A failed submit returns Exception with Submit's message. In that case the chosen
                // drive is not refreshed and the master backup is skipped.
                if (Submit(Timeouts.Fast, out ReturnMessage))
                {
                    return ReturnResult.Exception;
                }
                else
                {
                    // The drive and message returned by GetChosenDrive are not used afterwards.
                    // BackupXMLMaster then runs and Success is returned.
                    LogicalDrive ChosenDrive = new LogicalDrive();
                    MessageEventArgs tmpME;
                    GetChosenDrive(ref ChosenDrive, out tmpME);
                    BackupXMLMaster();

                    return ReturnResult.Success;
                }
            }
        }
        #endregion
}
