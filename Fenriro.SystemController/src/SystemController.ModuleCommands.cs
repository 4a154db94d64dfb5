/*
 * Module and schedule commands that clients call remotely. Each command edits NewMaster, a staged
 * copy of the configuration, and then either calls Submit at once or leaves the edit for a later
 * batch call. Existing state is read from xMaster and xStatus.StatusList, which are looked up by
 * the same index. Most commands first pass CheckModuleLogic, then find the module by ModuleName
 * and set its Action, and map a true return from Submit to ReturnResult.Error. The flags
 * DoingAdditions, DoingChanges, DoingRemovals, DoingStartSnapshot and ModifyModuleDetailsPending
 * are set by the batch paths and cleared again by ModifyModuleDetails and CancelBatch.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.Remoting;
using static Fenriro.Common.Definitions;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {
        #region WCF Methods

        /// <summary>
        /// Replaces all schedule entries for Permissions.ModuleName with at most one new entry,
        /// clears the staged action of every module, and submits.
        /// </summary>
        public ReturnResult UpdatePermissions(ScheduleSettings Permissions, out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            
            int RaisedError;
            List<ScheduleSettings> SavedIntervals;
            ScheduleSettings ss;

            LOG("Update permissions for: " + Permissions.ModuleName + ": AA = " + Permissions.AllowAuto.ToString() + 
                ", AM = " + Permissions.AllowManual.ToString() + ", AR = " + Permissions.AllowRestore.ToString() +
                            ", PER = " + Permissions.Persistent.ToString());
            ReturnMessage = null;
            // CheckModuleLogic runs only when at least one of the three permissions is false, and
            // it gets a null module name, so a request that allows everything is never rejected
            // here.
            if (!Permissions.AllowAuto || !Permissions.AllowManual || !Permissions.AllowRestore)
            {
                if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, null, out RaisedError))
                {
                    // A rejection returns the error code from CheckModuleLogic with an empty
                    // ModuleErrorStruct, because no module name was passed to the check.
                    ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Data);
                    return ReturnResult.Error;
                }
            }
            // Matches are collected first and removed in a second loop, because removing from a
            // List<T> inside its own foreach throws InvalidOperationException; this also clears
            // duplicate entries for the same module.
            SavedIntervals = new List<ScheduleSettings>();
            foreach (ScheduleSettings item in NewMaster.ScheduleList)
            {
                if (item.ModuleName == Permissions.ModuleName)
                {
                    SavedIntervals.Add(item);
                }
            }
            foreach (ScheduleSettings item in SavedIntervals)
            {
                NewMaster.ScheduleList.Remove(item);
            }
            // An entry is added only when something is restricted. For example, AllowAuto=true and
            // AllowManual=false give one entry with those values, while an all-true request just
            // removes the module's entries and adds none.
            if (!Permissions.AllowAuto || !Permissions.AllowManual || !Permissions.AllowRestore)
            {
                ss = new ScheduleSettings();
                ss.ModuleName = Permissions.ModuleName;
                ss.Persistent = Permissions.Persistent;
                ss.AllowAuto = Permissions.AllowAuto;
                ss.AllowManual = Permissions.AllowManual;
                ss.AllowRestore = Permissions.AllowRestore;
                NewMaster.ScheduleList.Add(ss);
            }
            // Every module's Action is reset to Nothing before submitting, so Start, Stop or other
            // marks left in NewMaster by earlier unsubmitted calls are dropped rather than carried
            // by this Submit.
            foreach (XMLModule item in NewMaster.ModuleList)
            {
                item.Action = ModuleActions.Nothing;
            }
            // A true result from Submit is reported as Error, and ReturnMessage then comes from
            // Submit.
            if (Submit(Timeouts.Normal, out ReturnMessage))
            {
                return ReturnResult.Error;
            }
            else
            {
                return ReturnResult.Success;
            }

        }

        /// <summary>
        /// Reads from the committed xMaster rather than the staged NewMaster and builds a fresh
        /// ScheduleSettings for each entry, copying five fields, so changes a caller makes to the
        /// returned objects do not reach xMaster's entries.
        /// </summary>
        public List<ScheduleSettings> GetSchedulePermissions()
        {
            List<ScheduleSettings> CopyOfIntervals = new List<ScheduleSettings>();
            ScheduleSettings ss;
            foreach (ScheduleSettings item in xMaster.ScheduleList)
            {
                ss = new ScheduleSettings();
                ss.ModuleName = item.ModuleName;
                ss.AllowAuto = item.AllowAuto;
                ss.AllowManual = item.AllowManual;
                ss.AllowRestore = item.AllowRestore;
                ss.Persistent = item.Persistent;
                CopyOfIntervals.Add(ss);
            }
            return CopyOfIntervals;
        }


        /// <summary>
        /// Swaps the staged module of the same name for the caller's XMLModule and picks its Action
        /// by comparing it with the committed copy. With SubmitBatch false it only stages the
        /// change; with SubmitBatch true it submits if this call or an earlier staged call found a
        /// change.
        /// </summary>
        public ReturnResult ModifyModuleDetails(ref XMLModule XMLModule, bool SubmitBatch, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            
            ReturnMessage = null;
            bool ChangeDetected = false;

            // With SubmitBatch true the loop does not stop at the first match, so every module of
            // that name in NewMaster is replaced before the batch path below runs.
            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == XMLModule.ModuleName)
                {
                    // After this assignment NewMaster.ModuleList[i] is XMLModule itself, so the
                    // comparison below is against the committed xMaster module of the same name.
                    // That relies on xMaster and xStatus.StatusList sharing index order.
                    NewMaster.ModuleList[i] = XMLModule;
                    // c stays -1 when the module is not in xMaster yet, which happens after an
                    // AddModule that has not been submitted.
                    int c = -1;
                    for (int k = 0; k < xMaster.ModuleList.Count; k++)
                    {
                        if (xMaster.ModuleList[k].ModuleName == XMLModule.ModuleName)
                        {
                            c = k;
                            break;
                        }
                    }
                    // A module in JobListAttached status is never marked Modify, even if its
                    // details differ from the committed copy; its Action is set to Nothing
                    // instead. A module not yet committed keeps the Stop action of an addition.
                    if (c == -1)
                    {
                        ChangeDetected = true;
                        NewMaster.ModuleList[i].Action = ModuleActions.Stop;
                    }
                    else if ((xStatus.StatusList[c].Status != Status.JobListAttached) && 
                        !XMLModule.IsEqual(NewMaster.ModuleList[i], xMaster.ModuleList[c]))
                    {
                        ChangeDetected = true;
                        NewMaster.ModuleList[i].Action = ModuleActions.Modify;
                    }
                    else
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.Nothing;
                    }
                    
                    // In staging mode the method returns after the first match, and
                    // ModifyModuleDetailsPending remembers that a change was found so a later
                    // SubmitBatch call still submits even if that call finds none.
                    if (!SubmitBatch)
                    {
                        DoingChanges = true;
                        if (ChangeDetected)
                        {
                            ModifyModuleDetailsPending = true;
                        }

                        return ReturnResult.Success;
                    }
                }
            }
            // The batch path is also reached when no module matched, and then it does not report
            // 9019; it only decides whether a submit is needed.
            if (SubmitBatch)
            {
                // Nothing changed in this call or in staged calls, so the four Doing flags are
                // cleared and Success is returned without calling Submit;
                // ModifyModuleDetailsPending is not touched here.
                if (!ChangeDetected && !ModifyModuleDetailsPending)
                {
                    DoingAdditions = false;
                    DoingChanges = false;
                    DoingRemovals = false;
                    DoingStartSnapshot = false;
                    return ReturnResult.Success;
                }

                // Submit runs with Timeouts.Normal, and a true result means Error.
                if (Submit(Timeouts.Normal, out ReturnMessage))
                {
                    return ReturnResult.Error;
                }
                else
                {
                    return ReturnResult.Success;
                }
            }
            else
            {
                // Reached only with SubmitBatch false when no module in NewMaster has the given
                // name.
                ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(XMLModule.ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
        }

        /// <summary>
        /// Stages a new module with Action Stop and, with SubmitBatch true, submits at once;
        /// otherwise the addition waits for a later batch submit.
        /// </summary>
        public ReturnResult AddModule(ref XMLModule XMLModule, bool SubmitBatch, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            // CheckModuleLogic is given the new module's name; any error code it raises is
            // returned with that name.
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, XMLModule.ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(XMLModule.ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            // The duplicate check is against NewMaster, so it also catches a name added by an
            // earlier unsubmitted AddModule in the same batch; a duplicate returns 9020.
            foreach (XMLModule item in NewMaster.ModuleList)
            {
                if (item.ModuleName == XMLModule.ModuleName)
                {
                    ReturnMessage = new MessageEventArgs(9020, 
                        new ModuleErrorStruct(XMLModule.ModuleName), "", "", MessageSeverity.Data);
                    return ReturnResult.Error;
                }
            }
            DoingAdditions = true;
            // Stop is the action a new module is staged with, and ModifyModuleDetails gives the
            // same action to a module missing from xMaster.
            XMLModule.Action = ModuleActions.Stop;
            NewMaster.ModuleList.Add(XMLModule);
            if (SubmitBatch)
            {
                if (Submit(Timeouts.Normal, out ReturnMessage))
                {
                    return ReturnResult.Error;
                }
                else
                {
                    return ReturnResult.Success;
                }

            }
            else
            {
                return ReturnResult.Success;
            }
        }

        /// <summary>
        /// Removes the first staged module with the given name; with SubmitBatch true it submits
        /// using the longer Timeouts.Extended, otherwise it leaves the removal staged.
        /// </summary>
        public ReturnResult RemoveModule(string ModuleName, bool SubmitBatch, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            int i = -1;
            bool found = false;

            i = 0;
            // The search leaves i at the matching index, and found records whether the loop
            // stopped on a match or ran off the end.
            for (; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    found = true;
                    break;
                }
            }
            if ((i == -1) || (!found))
            {
                // 9019 is returned when no staged module has the name, and NewMaster is left
                // unchanged.
                ReturnMessage = new MessageEventArgs(9019, 
                    new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            // DoingRemovals is set before the removal and whether or not this call submits, so a
            // later batch call can see that a removal is pending.
            DoingRemovals = true;
            NewMaster.ModuleList.Remove(NewMaster.ModuleList[i]);
            if (SubmitBatch)
            {
                // Removals are the only command here that submits with Timeouts.Extended instead
                // of Timeouts.Normal.
                if (Submit(Timeouts.Extended, out ReturnMessage))
                {
                    return ReturnResult.Error;
                }
                else
                {
                    return ReturnResult.Success;
                }
            }
            else
            {
                return ReturnResult.Success;
            }
        }

        /// <summary>
        /// Checks the rename request and, when OldName exists in NewMaster, calls Submit
        /// immediately; there is no batch mode for this command.
        /// </summary>
        public ReturnResult RenameModule(string OldName, string NewName, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, OldName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(OldName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            // Renaming to the same name is rejected with 9022 before any list is scanned.
            if (OldName == NewName)
            {
                ReturnMessage = new MessageEventArgs(9022, new ModuleErrorStruct(OldName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            bool ExistsUnacceptable = false;
            // The name-clash scan is done on the committed xMaster under ModuleListLock and does
            // not look at NewMaster, so a name that is only staged does not block it; a clash
            // returns 9023 carrying NewName.
            lock (ModuleListLock)
            {
                foreach (XMLModule item in xMaster.ModuleList)
                {
                    if (item.ModuleName == NewName)
                    {
                        ExistsUnacceptable = true;
                    }
                }
            }
            if (ExistsUnacceptable)
            {
                ReturnMessage = new MessageEventArgs(9023, new ModuleErrorStruct(NewName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            // The first staged module named OldName leads straight to Submit; if none is found,
            // 9019 is returned carrying OldName.
            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == OldName)
                {
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(OldName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }
        /// <summary>
        /// Marks the first staged module with this name for StartSnap and sets DoingStartSnapshot;
        /// with SubmitBatch false the mark stays staged for a later batch submit.
        /// </summary>
        public ReturnResult StartSnapshot(string ModuleName, bool SubmitBatch,
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }
            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    DoingStartSnapshot = true;
                    NewMaster.ModuleList[i].Action = ModuleActions.StartSnap;
                    if (SubmitBatch)
                    {
                        if (Submit(Timeouts.Normal, out ReturnMessage))
                        {
                            return ReturnResult.Error;
                        }
                        else
                        {
                            return ReturnResult.Success;
                        }

                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }

        /// <summary>
        /// Marks each named module for Start, checking each name with CheckModuleLogic in list
        /// order, and calls Submit only once, after the last name has been marked.
        /// </summary>
        public ReturnResult StartModule(List<string> ModuleNames, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;

            int RaisedError;
            int count = -1;
            bool found;
            foreach (string item in ModuleNames)
            {
                // count is the index of the current name in ModuleNames; it starts at -1 so the
                // first pass makes it 0.
                count++;
                if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, item, out RaisedError))
                {
                    ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(item), "", "", MessageSeverity.Data);
                    return ReturnResult.Error;
                }
                found = false;
                for (int i = 0; i < NewMaster.ModuleList.Count; i++)
                {
                    if (NewMaster.ModuleList[i].ModuleName == item)
                    {
                        found = true;
                        NewMaster.ModuleList[i].Action = ModuleActions.Start;
                        // Submit happens only for the last name. For ["A","B","C"], A and B are
                        // only marked Start, and Submit runs once C is marked; if B fails the
                        // check or is missing, the error is returned, A stays marked Start in
                        // NewMaster, and nothing is submitted.
                        if (count == ModuleNames.Count - 1)
                        {
                            if (Submit(Timeouts.Normal, out ReturnMessage))
                            {
                                return ReturnResult.Error;
                            }
                            else
                            {
                                return ReturnResult.Success;
                            }
                        }
                    }
                }
                // A name that matches no staged module stops the whole request with 9019 carrying
                // that name.
                if (!found)
                {
                    ReturnMessage = new MessageEventArgs(9019, 
                        new ModuleErrorStruct(item), "", "", MessageSeverity.Data);
                    return ReturnResult.Error;
                }
            }
            // Reached only when ModuleNames is empty, since every non-empty list returns from
            // inside the loop.
            return ReturnResult.Error;
        }
        /// <summary>
        /// Marks the first staged module of this name for Stop and submits at once; an unknown name
        /// returns 9019 without submitting.
        /// </summary>
        public ReturnResult StopModule(string ModuleName, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    NewMaster.ModuleList[i].Action = ModuleActions.Stop;
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }
        /// <summary>
        /// With AbortJobList true, every staged module is first marked Cancel and the target is
        /// then overwritten with CancelStop; for modules A, B and C, aborting B gives A=Cancel,
        /// B=CancelStop, C=Cancel. Without it only the target changes, to PrepareStop.
        /// </summary>
        public ReturnResult AbortModule(string ModuleName, bool AbortJobList,
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;

            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            // The Cancel marks are set before the target is searched for, so with an unknown name
            // they stay in NewMaster even though 9019 is returned and nothing is submitted.
            if (AbortJobList)
            {
                foreach (XMLModule item in NewMaster.ModuleList)
                {
                    item.Action = ModuleActions.Cancel;
                }
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    if (AbortJobList)
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.CancelStop;
                    }
                    else
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.PrepareStop;
                    }
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }
        /// <summary>
        /// Works the same way as AbortModule: AbortJobList marks all staged modules Cancel and
        /// gives the target CancelPrepareStop; otherwise only the target gets CancelPrepare. The
        /// change is then submitted.
        /// </summary>
        public ReturnResult AbortPreparation(string ModuleName, bool AbortJobList,
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            // As in AbortModule, these Cancel marks stay staged if the module name is not found.
            if (AbortJobList)
            {
                foreach (XMLModule item in NewMaster.ModuleList)
                {
                    item.Action = ModuleActions.Cancel;
                }
            }
            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    if (AbortJobList)
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.CancelPrepareStop;
                    }
                    else
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.CancelPrepare;
                    }
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;

        }
        /// <summary>
        /// Marks only the named module Cancel and submits; other staged modules keep their current
        /// actions.
        /// </summary>
        public ReturnResult CancelPending(string ModuleName, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    NewMaster.ModuleList[i].Action = ModuleActions.Cancel;
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }

        /// <summary>
        /// Marks the named module Revert and submits at once; an unknown name returns 9019.
        /// </summary>
        public ReturnResult RevertSnapshot(string ModuleName, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    NewMaster.ModuleList[i].Action = ModuleActions.Revert;
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;

        }
        /// <summary>
        /// LeaveRunning picks CleanLeaveRunning, otherwise CleanStop is used; the change is
        /// submitted at once.
        /// </summary>
        public ReturnResult CleanLogFile(String ModuleName, bool LeaveRunning, 
            out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name); 
            ReturnMessage = null;
            int RaisedError;
            if (!CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, ModuleName, out RaisedError))
            {
                ReturnMessage = new MessageEventArgs(RaisedError, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
                return ReturnResult.Error;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    if (LeaveRunning)
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.CleanLeaveRunning;
                    }
                    else
                    {
                        NewMaster.ModuleList[i].Action = ModuleActions.CleanStop;
                    }
                    if (Submit(Timeouts.Normal, out ReturnMessage))
                    {
                        return ReturnResult.Error;
                    }
                    else
                    {
                        return ReturnResult.Success;
                    }
                }
            }
            ReturnMessage = new MessageEventArgs(9019, new ModuleErrorStruct(ModuleName), "", "", MessageSeverity.Data);
            return ReturnResult.Error;
        }
        /// <summary>
        /// Passes both masters to XMLMaster.Clone and clears all five batch flags, including
        /// ModifyModuleDetailsPending, which the batch path of ModifyModuleDetails leaves set.
        /// </summary>
        public void CancelBatch()
        {
            XMLMaster.Clone(ref xMaster, ref NewMaster);
            DoingAdditions = false;
            DoingChanges = false;
            DoingRemovals = false;
            DoingStartSnapshot = false;
            ModifyModuleDetailsPending = false;

        }
        #endregion
    }
}
