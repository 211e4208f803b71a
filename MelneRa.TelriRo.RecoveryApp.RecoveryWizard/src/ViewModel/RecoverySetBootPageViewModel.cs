using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;
using System.Reflection;

using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;

using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;

using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;
using LogLevel = MelneRa.Logger.LogLevel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// This is the ViewModel of the Set Boot Page for the Recovery UI Wizard.
    /// Users will be able to change the boot order at this screen.
    /// </summary>
    public class RecoverySetBootPageViewModel : RecoveryWizardPageViewModelBase
    {
        #region constructors
        /// <summary>
        /// Constructor of the Set Boot Page of the Recovery Wizard.
        ///
        /// </summary>
        /// <param name="recovery"></param>
        /// <param name="parentWizard"></param>
        public RecoverySetBootPageViewModel(Recovery recovery, RecoveryWizardViewModel parentWizard) :
            base(recovery)
        {
            _recovery = recovery;
            _parent = parentWizard;

            BootOptionsData = new ObservableCollection<BootViewModel>();
            maxBootOrder = 0;
            myIBCDObjectList = new List<IBCDObject>();

            startingBootOrder = 1;
            numOSLoadersFoundInBootSequence = 0;
        } // end constructor
        #endregion

        #region properties
        /// <summary>
        /// Makes the Data Binding in XAML work
        /// </summary>
        public string foo { get { return "Hello World!!"; } }

        /// <summary>
        /// Data holder for boot order data
        /// </summary>
        public ObservableCollection<BootViewModel> BootOptionsData
        {
            get;
            set;
        }

        private static string _test = null;
        /// <summary>
        /// Test value
        /// </summary>
        public static string test_
        {
            get { return _test; }
            set { _test = value; }
        }
        #endregion

        #region implementation of base class
        /// <summary>
        /// The Display Name for Boot Options Page.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return Strings.Boot_Page;
            }
        }

        /// <summary>
        /// The visual column to position the Boot Options Page.
        /// </summary>
        public override int Column
        {
            get
            {
                return 4;
            }
        }

        #region Move To Page Methods

        internal override bool IsValid()
        {
            // not validating anything, rely on the volume
            return true;
        }

        internal override bool CanMoveToPreviousPage()
        {
            return true;
        }

        internal override bool CanMoveToStartPage()
        {
            return true;
        }

        internal override bool DoMoveToStartPage()
        {
            bool returnCode = true;

            // user has decided to start over, we will throw out the disk and volume
            // assignments, and go back to the start page.
            // prompt to just confirm this

            if (_recovery.TaskList.Count > 0)
            {
                // disk and/or volume assignments have been run, confirm start over
                MessageBoxResult saveResult = System.Windows.MessageBox.Show(
                    "You will lose any mappings you made. Are you sure?",
                    "TelriRo - leaving Boot Order page",
                    MessageBoxButton.OKCancel
                    );

                if (saveResult != MessageBoxResult.OK)
                {
                    returnCode = false;
                    return returnCode;
                }
            }

            // remove any tasks in the recovery task list
            // they are invalid once we start over
            _recovery.ClearTasks();

            return returnCode;
        }

        internal override bool ShowCommitButton()
        {
            return false;
        }

        internal override bool IsBootOrderPage()
        {
            return true;
        }

        internal override bool IsWimMapPage()
        {
            return false;
        }

        /// <summary>
        /// This method is called when one of the boot sequence number boxes loses focus.
        /// It checks the first changed row: an empty value removes the entry from the boot
        /// sequence, a number between 1 and the highest boot order is accepted, anything
        /// else is reported to the user and the previous value is restored.
        /// </summary>
        /// <param name="sender"></param>
        public void LostFocus(object sender)
        {
            short bootSeqNumberEntryCounter = 0;   // this handles multiple entries in the same box
            int userInputtedBootSeqNumberInt;

            // message shown to the user on an unexpected exception
            string sb = "";

            // Only the first row whose text differs from newBootOrderNumber is handled. Every
            // branch below ends in break, so one focus loss processes one edit.
            foreach (BootViewModel item in BootOptionsData)
            {
                bootSeqNumberEntryCounter++;

                if (item.uiBootOrderNumber != item.newBootOrderNumber)
                {
                    if (_recovery.logger != null)
                    {
                        _recovery.logger.LogMessage("UI: Set Boot Order - The boot order screen has changed on row {0}. The old value was '{1}', the new value is '{2}'",
                                                bootSeqNumberEntryCounter,
                                                item.uiBootOrderNumber,
                                                item.newBootOrderNumber);
                    }

                    // user un-checked the checkbox so clear the value in the Boot Order textbox
                    if (item.uiBootOrderNumber.Length == 0 || item.uiBootOrderNumber == " ")
                    {
                        // The count is decremented without checking whether the row was in the
                        // sequence before, so it follows the user's edits rather than the store's
                        // contents.
                        numOSLoadersFoundInBootSequence--;

                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - User has removed boot order number '{0}' from the boot order sequence. Number of OS Loaders in Boot Sequence = {1}",
                                                        item.uiBootOrderNumber,
                                                        numOSLoadersFoundInBootSequence);
                        }

                        // technically we've not changed the boot order yet - update info
                        // for the UI but don't actually change the order
                        item.uiBootOrderNumber = "";
                        item.newBootOrderNumber = item.uiBootOrderNumber;
                        item.prevBootOrderNumber = item.uiBootOrderNumber;

                        bootOrderChangedFlag = true;    // indicate the boot order has changed

                        break;   // exit forech()
                    }

                    userInputtedBootSeqNumberInt = 0;   // no match

                    try
                    {
                        // Convert.ToInt32 on an empty string throws FormatException. That case is
                        // handled above, so this only sees non-empty text.
                        userInputtedBootSeqNumberInt = Convert.ToInt32(item.uiBootOrderNumber);
                    }
                    catch (FormatException)
                    {
                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - An invalid character ({0}) was entered on the boot order screen.",
                                                        item.uiBootOrderNumber);
                        }

                        System.Windows.Forms.MessageBox.Show(
                                                "In invalid character was entered in the boot order sequence text box.\n" +
                                                "Valid values are 1 to " + maxBootOrder + ". Please update the boot sequence values.",
                                                "TelriRo - Invalid sequence entered for Boot Order",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Asterisk);

                        // restore the old value
                        item.uiBootOrderNumber = item.prevBootOrderNumber;

                        break;    // break from foreach() loop
                    }
                    catch (Exception ex)
                    {
                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: Convert.ToInt32 threw an exception.",
                                                        LogLevel.Error);
                        }

                        sb = "Unexpected exception error in LostFocus() method. Please try again by clicking the 'Back' button and then returning to this page.";
                        HandleException(ex, sb);

                        // restore the old value
                        item.uiBootOrderNumber = item.prevBootOrderNumber;

                        break;
                    }


                    // An accepted value is copied to new and prev, so a later invalid entry
                    // restores this value rather than the one loaded from the store.
                    if (userInputtedBootSeqNumberInt > 0 && userInputtedBootSeqNumberInt <= maxBootOrder)
                    {
                        // aok - updatd ui but don't actually change boot order yet
                        numOSLoadersFoundInBootSequence++;

                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - A new boot order number was entered - replacing '{0}' with '{1}' in the boot order seqence. Total OS Loaders in Boot Seqeucne = {2}",
                                                        item.prevBootOrderNumber, 
                                                        item.uiBootOrderNumber,
                                                        numOSLoadersFoundInBootSequence);
                        }

                        item.newBootOrderNumber = item.uiBootOrderNumber;
                        item.prevBootOrderNumber = item.uiBootOrderNumber;

                        bootOrderChangedFlag = true;    // indicate the boot order has changed

                        break;   // exit forech() loop
                    }

                    // current OS doesn't support backup sets so if the user tried to
                    // change the boot order restore their original boot order
                    if (maxBootOrder == 1)
                    {
                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - An invalid entry was made on the boot order screen (value = {0}) - outside allowable value of 1",
                                                        userInputtedBootSeqNumberInt);
                        }

                        System.Windows.Forms.MessageBox.Show(
                                                "Boot order number '" + item.uiBootOrderNumber + "' is invalid.\n" +
                                                "Only a value of 1 can be used.",
                                                "TelriRo - Invalid Boot Order sequence number",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // let the user try again

                        if (_recovery.logger != null)
                        {
                            _recovery.logger.LogMessage("UI: Set Boot Order - An invalid entry was made on the boot order screen (value = '{0}') - outside allowable values which are between 1 and {1}",
                                                        userInputtedBootSeqNumberInt, maxBootOrder);
                        }

                        System.Windows.Forms.MessageBox.Show(
                                                "Boot order number '" + item.uiBootOrderNumber + "' is invalid.\n" +
                                                "Valid numbers are between 1 and " + maxBootOrder,
                                                "TelriRo - Invalid Boot Order sequence number",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }

                    // restore the old value
                    item.uiBootOrderNumber = item.prevBootOrderNumber;

                    break;
                }

            } // end foreach() loop
        } // end method


        /// <summary>
        /// This method is called when someone changes the boot sequence number.
        /// It gets the boot sequence number as a string and checks whether it is
        /// one of the whole numbers between 1 and the highest boot order number.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BootOrderTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            string sender_str = sender.ToString();
            string source_str = e.Source.ToString();
            string[] bootSeqNum = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

            TextBox tb = sender as TextBox;
            string bootSeqTextData = tb.Text;
            bool validBootOrderString = false;

            // Only single-digit strings can match, because bootSeqNum holds "0" to "9". The i > 9
            // test never fires, since i < bootSeqNum.Length already stops the loop at 9.
            for (int i = 1; i <= maxBootOrder && i < bootSeqNum.Length; i++)
            {
                if (bootSeqNum[i] == bootSeqTextData)
                {
                    validBootOrderString = true;

                    // This will cause/generate an exception if the string Text is not a number
                    int bootOrderSequenceNumAsWholeNum = Convert.ToInt32(bootSeqTextData);
                }

                if (i > 9)
                {
                    break;
                }
            } // end for()
        } // end BootOrderTextBoxChanged()


        /// <summary>
        /// This method is called when the user clicks the "Next" button.
        /// In it we create the list of IBCDObject's sorted in the desired order,
        /// create the task that sets the boot sequence with the image volume of the
        /// first protected machine, and run it through Try, Confirm, Do and Commit.
        /// </summary>
        /// <returns></returns>
        public bool CreateTasksForBootOrder()
        {
            // return value
            bool retCode = false;
            // This local hides the bootOrderChangedFlag field of the same name. The field set in
            // LostFocus is not read here.
            bool bootOrderChangedFlag = false;

            List<IBCDObject> bootOrderListOfBCDObjects = null;

            bootOrderListOfBCDObjects = new List<IBCDObject>();

            if (_recovery.logger != null)
            {
                _recovery.logger.LogMessage("UI: Set Boot Order Page - Create the necessary tasks for setting the boot order.");
            }


            // 1. Determine if any changes were made to the boot order and if so
            // create the list in the desired order
            foreach (BootViewModel item in BootOptionsData)
            {
                // The check uses init against new, not the bootOrderChangedFlag field set by
                // LostFocus. A row changed and then changed back to its original value counts as
                // unchanged.
                if (item.initBootOrderNumber != item.newBootOrderNumber)
                {
                    bootOrderChangedFlag = true;
                    break;
                }
            }

            if (bootOrderChangedFlag)
            {
                bool bootSeqErrFlag = false;
                int bootNumberToSet = 1;
                bool gapFlag = false;
                int gapNumber = 1;

                // This loop takes the things in the list of OS'es checked by the
                // user and creates a list in the user specified order.
                // It also checks for some simple errors like doesn't start at 1, gaps in sequence and duplicate numbers.
                for (int i = 0; i < maxBootOrder; i++)
                {
                    bootSeqErrFlag = false;

                    foreach (BootViewModel x in BootOptionsData)
                    {
                        // The comparison is on strings, so a value such as "01" never matches "1"
                        // and is treated as if the number were missing.
                        if (x.newBootOrderNumber == bootNumberToSet.ToString())
                        {
                            // check if it's a duplicate
                            if (bootSeqErrFlag)
                            {
                                // previously found this value so it's a duplicate
                                if (_recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order - An invalid boot order sequence was entered. Number '{0}' was used more than once.",
                                                                bootNumberToSet);
                                }

                                System.Windows.Forms.MessageBox.Show(
                                                "An invalid boot order sequence was entered. Number " + bootNumberToSet + " was used more than once. Please correct the sequence.",
                                                "TelriRo - Invalid boot order sequence entered",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Asterisk);

                                // duplicate entry - user must must correct manually
                                
                                return retCode; // false
                            }
                            else if (gapFlag)
                            {
                                // found a gap in the sequence
                                if (_recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order - An invalid boot order sequence was entered. There was no '{0}' in the sequence.",
                                                                gapNumber);
                                }

                                System.Windows.Forms.MessageBox.Show(
                                                "An invalid boot order sequence was entered. There was no '" + gapNumber + "' in the sequence. Please correct the sequence.",
                                                "TelriRo - Invalid boot order sequence entered",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Asterisk);

                                // gap in sequence - user must must correct manually
                                return retCode; // false
                            }

                            // If we get here we found a value, add it to the list of BCDObjects.
                            // Each supported OS will have a boot sequencing number, the seqence number must start at 
                            // 1 and go up sequentially - each number cannot be used more than once. If the user
                            // enters OS's and a sequence number that isn't valid we won't allow them to click the
                            // 'Next' button on this screen. 
                            bootOrderListOfBCDObjects.Add(x.BCDObjectBeingActedOn);
                            // Here bootSeqErrFlag means "this number was already found". A second
                            // row with the same number hits the duplicate branch on the next
                            // match.
                            bootSeqErrFlag = true;

                        } // end test for match on boot sequence order number

                    } //end foreach()

                    // It's okay to find a missing value as the 1st thing that's checked.
                    // Not okay to find a gap in the middle, to pick up on this we flag
                    // it as a gap in the seqence and try to find the next number.
                    if (!bootSeqErrFlag)
                    {
                        // An order that does not contain 1 is rejected at once, including the case
                        // where every box was cleared.
                        if (bootNumberToSet == 1)
                        {
                            if (_recovery.logger != null)
                            {
                                _recovery.logger.LogMessage("UI: Set Boot Order - An invalid boot order sequence was entered. The boot order sequence must start with 1.");
                            }

                            System.Windows.Forms.MessageBox.Show(
                                            "An invalid boot order sequence was entered. The boot order sequence must start with 1. Please correct the sequence.",
                                            "TelriRo - Invalid boot order sequence entered",
                                            System.Windows.Forms.MessageBoxButtons.OK,
                                            System.Windows.Forms.MessageBoxIcon.Asterisk);
                            return retCode; // false - error
                        }

                        gapFlag = true;
                        gapNumber = bootNumberToSet;
                    }

                    // next boot number
                    bootNumberToSet++;
                    
                } // end for()

                // get the disk image volume that is used by all setBoot operations
                IImageVolume bsc_Source_imageVolume = null;

                // The task always uses the first volume of the first protected machine of the
                // first profile as its image volume, whichever loaders were chosen.
                if (_recovery != null &&
                    _recovery.Wims != null &&
                    _recovery.Wims.Profiles != null &&
                    _recovery.Wims.Profiles.Count > 0 &&
                    _recovery.Wims.Profiles[0].ProtectedMachines.Count > 0 &&
                    _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes.Count > 0)
                {
                    // volumeLabel is read but not used.
                    string volumeLabel = _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes[0].Label;
                    bsc_Source_imageVolume = _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes[0];
                }
                else
                {
                    if (_recovery.logger != null)
                    {
                        _recovery.logger.LogMessage("UI: Set Boot Order Page - ERROR: imageVolumeToReturn argument is NULL! Unable to call CreateTaskToSetBootSequence() method",
                                                    LogLevel.Error);
                    }

                    System.Windows.Forms.MessageBox.Show("Error: Failed to add the new boot order sequence to the task list. The IImageVolume argument is null!\nThe program is unable to set the selected boot order.",
                                                        "TelriRo - Set Boot Order page has an invalid argument",
                                                        System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Error);

                    return retCode;
                }

                // Get the BCD Store (this is what we need to set the boot order),
                IBCDStore bcdStore = _recovery.Machines.BCDStore;

                ITask bootOrderTask = null;

                // Create the recovery task object
                // Set the boot sequence 
                try
                {
                    bootOrderTask = TaskFactory.CreateTaskToSetBootSequence(bsc_Source_imageVolume,
                                                                            bcdStore,
                                                                            bootOrderListOfBCDObjects);
                }
                catch (Exception ex)
                {
                    if (_recovery.logger != null)
                    {
                        _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: the call to TaskFactory.CreateTaskToSetBootSequence threw an exception.",
                                                    LogLevel.Error);
                    }

                    string msgBoxMessage = "An exception error occurred while trying to create the requested tasks for the set boot order screen actions. The program is unable to set the selected boot order.";
                    HandleException(ex, msgBoxMessage);
                }

                if (bootOrderTask != null)
                {
                    TaskState bootOrderTaskState = bootOrderTask.CurrentState;

                    if (bootOrderTaskState == TaskState.NotTried)
                    {
                        // execute the task to change the boot sequence
                        try
                        {
                            // This Try() call should return NeedsConfirmation
                            bootOrderTaskState = bootOrderTask.Try();

                            if (_recovery.logger != null)
                            {
                                _recovery.logger.LogMessage("UI: Set Boot Order - returned from callo to dvcTask.Try() (task was CreateTaskToSetBootSequence).");
                            }
                        }
                        catch (Exception error)
                        {
                            if (_recovery.logger != null)
                            {
                                _recovery.logger.LogMessage("UI: Exception Error: dvcTask.Try() threw an exception (task was CreateTaskToSetBootSequence).",
                                                            LogLevel.Error);
                            }

                            string msgBoxMessage = "An exception error occurred while calling the try command on the requested set boot order screen actions.";
                            HandleException(error, msgBoxMessage);
                        }
                        finally
                        {
                            switch (bootOrderTaskState)
                            {
                                case TaskState.NeedsConfirmation:
                                    // Get the mismatches, and ask the user to confirm the commit.
                                    bootOrderTask.GetReasonsNeedsConfirmation();
                                    DialogResult result = System.Windows.Forms.MessageBox.Show("Are you sure you want to set this boot order?",
                                                                                                "TelriRo - Set Boot Order Sequence",
                                                                                                MessageBoxButtons.YesNoCancel,
                                                                                                MessageBoxIcon.Question);
                                    // Only Yes proceeds. No or Cancel leaves the state at
                                    // NeedsConfirmation, so the method returns false and the user
                                    // stays on the page.
                                    switch (result)
                                    {
                                        case DialogResult.Yes:
                                            // confirm the task
                                            try
                                            {
                                                bootOrderTaskState = bootOrderTask.Confirm();

                                                if (_recovery.logger != null)
                                                {
                                                    _recovery.logger.LogMessage("UI: Set Boot Order - dvcTask.Confirm was successful for CreateTaskToSetBootSequence");
                                                }
                                            }
                                            catch (Exception error)
                                            {
                                                if (_recovery.logger != null)
                                                {
                                                    _recovery.logger.LogMessage("UI: Exception Error: dvcTask.Confirm() threw an exception (task was CreateTaskToSetBootSequence).",
                                                                                LogLevel.Error);
                                                }

                                                string msgBoxMessage = "An exception occurred while trying to confirm the requested set boot order screen actions. The program is unable to set the selected boot order.";
                                                HandleException(error, msgBoxMessage);
                                            }
                                            finally
                                            {
                                                if (bootOrderTaskState == TaskState.Ready)
                                                {
                                                    // After confirm we should get a TaskState of "Ready"
                                                    // now execute the task
                                                    try
                                                    {
                                                        bootOrderTaskState = bootOrderTask.Do();
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        if (_recovery.logger != null)
                                                        {
                                                            _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: dvcTask.Do() threw an exception (task was CreateTaskToSetBootSequence).",
                                                                                        LogLevel.Error);
                                                        }

                                                        string msgBoxMessage = "An exception error occurred while performing the Do operation on the requested set boot order screen actions. The program is unable to set the selected boot order.";
                                                        HandleException(error, msgBoxMessage);
                                                    }

                                                    if (bootOrderTaskState == TaskState.Done)
                                                    {
                                                        //commit the task after getting the Done message
                                                        MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine.PlatformAPI platformAPIInstance =
                                                            new MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine.PlatformAPI();

                                                        try
                                                        {
                                                            if (_recovery.logger != null)
                                                            {
                                                                _recovery.logger.LogMessage("UI: Set Boot Order - Calling dvcTask.Commit() for task CreateTaskToSetBootSequence.");
                                                            }

                                                            bootOrderTaskState = bootOrderTask.Commit(platformAPIInstance);
                                                        }
                                                        catch (Exception error)
                                                        {
                                                            if (_recovery.logger != null)
                                                            {
                                                                _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: dvcTask.Commit() threw an exception (task was CreateTaskToSetBootSequence).",
                                                                                            LogLevel.Error);
                                                            }

                                                            string msgBoxMessage = "An exception error occurred while performing the commit operation on the requested set boot order screen actions. The program is unable to set the selected boot order.";
                                                            HandleException(error, msgBoxMessage);
                                                        }
                                                        finally
                                                        {
                                                            retCode = (bootOrderTaskState == TaskState.Committed);     // Set return value to success only when committed.
                                                        } // end finally
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Error: bootOrderTaskState did not transition to Done after the Do operation. The program is unable to set the requested boot order.",
                                                                        "TelriRo - Internal state error",
                                                                        MessageBoxButtons.OK,
                                                                        MessageBoxIcon.Error);

                                                        if (_recovery.logger != null)
                                                        {
                                                            string err = GetTaskState(bootOrderTaskState);

                                                            _recovery.logger.LogMessage(
                                                                        "UI: Set Boot Order - Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order - task state did not transition to Done after dvcTask.Do() for CreateTaskToSetBootSequence. The task state is {0}",
                                                                        err,
                                                                        LogLevel.Error);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The bootOrderTaskState != 'TaskState.Ready' after the Confirm operation - ERROR
                                                    MessageBox.Show("Error: bootOrderTaskState did not transition to Ready after Confirm operation. The program is unable to set the requested boot order.",
                                                                    "TelriRo - Internal state error",
                                                                    MessageBoxButtons.OK,
                                                                    MessageBoxIcon.Error);

                                                    if (_recovery.logger != null)
                                                    {
                                                        string err = GetTaskState(bootOrderTaskState);

                                                        _recovery.logger.LogMessage(
                                                                    "UI: Set Boot Order - Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order - task state did not transition to Ready after dvcTask.Confirm() for CreateTaskToSetBootSequence. The task state is {0}",
                                                                    err,
                                                                    LogLevel.Error);
                                                    }
                                                }
                                            }

                                            break;
                                    }
                                    break;

                                default:
                                    // The bootOrderTaskState != 'TaskState.NeedsConfirguration' after the dvcTask.Try() operation - ERROR
                                    MessageBox.Show("Error: bootOrderTaskState is in an unexpected task state. The Set Boot Order operation has failed.\nThe program is unable to set the selected boot order.",
                                                    "TelriRo - Internal state error",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);

                                    if (_recovery.logger != null)
                                    {
                                        string err = GetTaskState(bootOrderTaskState);

                                        _recovery.logger.LogMessage(
                                                                    "UI: Set Boot Order - Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order - task state did not transition to NeedsConfirmation after dvcTask.Try() for CreateTaskToSetBootSequence. The task state is {0}",
                                                                    err,
                                                                    LogLevel.Error);
                                    }

                                    break; // don't really need this but standarding the code
                            }

                        } // end finally

                        // If we get here the task was committed. We now
                        // update the number of boot devices
                        if (bootOrderTaskState == TaskState.Committed)
                        {
                            // Update the recovery class's var
                            _recovery.NumBootDevices = bootOrderListOfBCDObjects.Count;

                            if (_recovery.logger != null)
                            {
                                _recovery.logger.LogMessage("UI: Set Boot Order - Successfully added tasks for CreateTaskToSetBootSequence - task state is Done. (There are {0} BCD objects in the Boot Sequence list.)",
                                                            _recovery.NumBootDevices);

                                if (_recovery.NumBootDevices != numOSLoadersFoundInBootSequence)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order - Warning: Mismatch between number of BCD objects in the Boot Sequence list {0} and numOSLoadersFoundInBootSequence {1} ",
                                                                _recovery.NumBootDevices, numOSLoadersFoundInBootSequence,
                                                                LogLevel.Warning);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order. The program is unable to set the selected boot order.",
                                            "TelriRo - Internal state error",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);

                            _recovery.NumBootDevices = (int)numOSLoadersFoundInBootSequence;

                            if (_recovery.logger != null)
                            {
                                string err = GetTaskState(bootOrderTaskState);

                                _recovery.logger.LogMessage(
                                            "UI: Set Boot Order - Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order - task state did not transition to Committed. The task state is {0}. The program is unable to set the selected boot order.",
                                            err,
                                            LogLevel.Error);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error: The Set Boot Order page was unable to make the necessary software changes to set the boot order.\n(Specifically, the task state did not change to NotTried).\nThe program is unable to set the selected boot order.",
                                        "TelriRo - Internal state error",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);

                        _recovery.NumBootDevices = (int)numOSLoadersFoundInBootSequence;

                        if (_recovery.logger != null)
                        {
                            string err = GetTaskState(bootOrderTaskState);

                            _recovery.logger.LogMessage(
                                        "UI: Set Boot Order - Error: The Set Boot Order page was unable to add the necessary tasks to change the boot order. The task state did not change to NotTried. The task state is {0}",
                                        err,
                                        LogLevel.Error);
                        }
                    }
                }  //end this ends the block for the case where the task was successfully created
            }
            else
            {
                // no changes were made to boot order and the user likely just clicking the Next -> button
                // to continue and we should continue them
                // no need to do anything further
                _recovery.NumBootDevices = (int)numOSLoadersFoundInBootSequence;

                if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order page - the boot sequence was not changed by the user. No tasks need to be added.");
                }

                retCode = true;   // indidicates success
            }

            return retCode;
        } // end method


        /// <summary>
        /// This method is called when one of the boot order drop down list boxes goes thru a change.
        /// </summary>
        public void BootOrderChanged()
        {
        } // end method


        /// <summary>
        /// Method to test out various Recovery.cs methods.
        /// </summary>
        public void SandBox()
        {
            string s;

            // path of the image file of the first protected machine volume
            s = _recovery.Wims.Profiles[0].ProtectedMachines[0].Volumes[0].ImageFile.Path;

            IDisk[] myDisks = _recovery.Machines.GetDisks();
            IDiskSegment[] mySegments;

            foreach (IDisk disk in myDisks)
            {
                IMachine machine = disk.Machine;
                machine.GetVolumes();
                mySegments = disk.GetDiskSegments();

                if (mySegments.Length > 0)
                {
                    foreach (IDiskSegment child in mySegments)
                    {
                        // only add ones that are partitions
                        if (child.Partition != null && child.ImageVolume != null)
                        {
                            child.Partition.Volume.GetPartitions();

                            string diskNum = child.Disk.Number.ToString();
                            string myDriveLetter = child.Partition.Volume.DriveLetter;
                            string isoFilePath = child.ImageVolume.ImageFile.Path;
                            string labelOfrecoverySeg = child.ImageVolume.Label;
                        }
                    }
                }
            }
        } // end method


        /// <summary>
        /// This method is called when the Set Boot Order page is navigated to.
        /// In it we call to get the list of boot images from the IBCDApplication's.
        /// We check the bcdstore to see which ones are in the boot sequence, mark
        /// those as checked with their boot sequence number, and display them
        /// sorted by boot order.
        /// </summary>
        /// <returns></returns>
        public bool GetOSLoadersFromBCDStore()
        {
            // This call and others in this method use _recovery.logger without a null check,
            // unlike the rest of the class. A null logger here throws.
            _recovery.logger.LogMessage("UI: Set Boot Order: Getting OS Loaders from BCD Store.");

            // initialize the variables
            numOSLoadersFoundInBootSequence = 0;
            maxBootOrder = 0;
            _recovery.NumBootDevices = 0;

            List<BootViewModel> listOfBV = new List<BootViewModel>();
            int OSLoaders_counter = 0;

            // We get the OS Loaders from the Bcd Store and then get the list of things in the boot sequence.
            // Then we display the OS Loaders, the ones in the boot sequence are checked.
            if (OSLoaders != null)
            {
                // reset the list of OS loaders
                OSLoaders = null;
            }

            if (myIBCDObjectList != null && myIBCDObjectList.Count > 0)
            {
                // start with an empty list
                myIBCDObjectList.Clear();
                myIBCDObjectList = null;
                myIBCDObjectList = new List<IBCDObject>();
            }

            if (_recovery != null &&
                _recovery.Machines != null &&
                _recovery.Machines.BCDStore != null &&
                _recovery.Machines.BCDStore.BootManager != null &&
                _recovery.Machines.BCDStore.BootManager.BootSequence != null)
            {
                // get the list of OS loaders installed on the recovery machine
                IBCDApplication[] bootSequenceOSLoaders = null;

                try
                {
                    OSLoaders = _recovery.Machines.BCDStore.GetOSLoaders();
                }
                catch (Exception ex)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: the call to GetOSLoaders() threw an exception.",
                                                LogLevel.Error);

                    string msgBoxMessage = "An exception occurred while trying to get the OS's in the BCD Store for the Boot Order Sequence.\nThe program is unable to set the boot order.";

                    HandleException(ex, msgBoxMessage);
                    return false;
                }

                // Now get the Boot Sequence
                try
                {
                    bootSequenceOSLoaders = _recovery.Machines.BCDStore.BootManager.BootSequence;
                }
                catch (Exception ex)
                {
                    if (_recovery.logger != null)
                    {
                        _recovery.logger.LogMessage("UI: Set Boot Order - Exception Error: BCDStore.BootManager.BootSequence threw an exception.",
                                                    LogLevel.Error);
                    }

                    string msgBoxMessage = "An exception occurred while trying to get the Boot Sequence from the BCD Store.\nThe program is unable to set the boot order.";

                    HandleException(ex, msgBoxMessage);
                    return false;
                }

                // verify the objects are not null
                if (OSLoaders == null || OSLoaders.Length == 0)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - Machines.BCDStore.GetOSLoaders() didn't return anything - it's either null or has a length of 0 so returning");

                    MessageBox.Show("No OS's were found on the recovery machine so there is not boot order to set.",
                                    "TelriRo - No OS found on recovery machine",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                    return false;
                }

                if (bootSequenceOSLoaders == null)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - .Machines.BCDStore.BootManager.BootSequence does not contain anything - it's value is null");
                }
                else
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - .Machines.BCDStore.BootManager.BootSequence contains {0} elements", bootSequenceOSLoaders.Length);
                }

                _recovery.logger.LogMessage("UI: Set Boot Order - .Machines.BCDStore.GetOSLoaders() returned {0} elements", OSLoaders.Length);

                // Empty the display.
                BootOptionsData.Clear();
                OSLoaders_counter = 1;         // initialize this for the next loop - used to disaply the boot sequence order in the ui

                startingBootOrder = 1;

                // Here we display any OS Loaders installed on the recovery machine boot sequence
                // loop thru the installed OSLoaders and display the ones in the boot sequence as
                // "checked" and with the boot sequence number.
                foreach (IBCDApplication oSLoader in OSLoaders)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order: Looping thru each OS Loader to check if it's in the boot sequence. Loop iteration {0}.", OSLoaders_counter);

                    // if the OS Loader is NOT in the boot sequence dipslay the line but don't check the checkbox
                    // and leave the boot sequence # empty
                    // Otherwise if the OS Loader IS in the boot sequence display it as checked with the boot order number
                    bootobj = new BootViewModel(oSLoader);
                    // maxBootOrder counts every OS loader, sequenced or not, so it is the highest
                    // number a user may type. For example, with 3 loaders, the valid values are 1
                    // to 3.
                    maxBootOrder++;

                    short bootSequenceCounter = 0;      // initialized for each execution of this loop

                    IBCDObject bcdObjectFromOSLoader = oSLoader as IBCDObject;
                    Guid oSLoader_guid = bcdObjectFromOSLoader.Id;

                    bool bootSequenceObjectFound = false;   // no match found in boot sequence

                    if (bootSequenceOSLoaders != null)
                    {
                        foreach (IBCDApplication bootSequenceOSLoader in bootSequenceOSLoaders)
                        {
                            bootSequenceCounter++;
                            _recovery.logger.LogMessage("UI: Set Boot Order - Looping thru each BootSequence object to see if any guids match the OSLoader guid. Loop iteration {0}.", bootSequenceCounter);

                            IBCDObject bootSequenceBCDObj = bootSequenceOSLoader as IBCDObject;
                            Guid bootSequenceBCDObj_guid = bootSequenceBCDObj.Id;

                            // For each boot-sequence entry this walks every disk partition's BCD
                            // applications and pops a message box for each match with a mapped
                            // image volume. It runs once per loader per sequence entry checked
                            // before the match.
                            if (_parent.DiskDrives.Count > 0)
                            {
                                foreach (DiskViewModel<uint> diskDrive in _parent.DiskDrives)
                                {
                                    foreach (DiskSegmentViewModel<uint> partition in diskDrive.PartitionVMs)
                                    {
                                        if (partition.VolumeRef != null)
                                        {
                                            IBCDApplication[] bcdApplication = null;

                                            bcdApplication = partition.VolumeRef.GetBCDApplications();

                                            foreach (IBCDApplication element in bcdApplication)
                                            {
                                                // convert elements to BCD objects
                                                IBCDObject elementObject = element as IBCDObject;

                                                Guid recoverVolumeID = elementObject.Id;

                                                if (recoverVolumeID == oSLoader_guid)
                                                {
                                                    if (partition.MappedImageVolumeVM != null)
                                                    {
                                                        string driveLetter = partition.MappedImageVolumeVM.DriveLetter;
                                                        string backupSetName = partition.MappedImageVolumeVM.MachineVM.ImageProfileVM.Name;

                                                        string message = "PAT:  Drive Letter = " + driveLetter + ";  Backup Set Name = " + backupSetName;

                                                        System.Windows.Forms.MessageBox.Show(message);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            if (bootSequenceBCDObj_guid == oSLoader_guid)
                            {
                                // We found a match, the OS Loader is in the boot sequence
                                // update the display
                                myIBCDObjectList.Add(bcdObjectFromOSLoader);
                                // bootSequenceCounter is the 1-based position of the matching
                                // entry in BootSequence. For example, a loader found as the third
                                // element gets "3" in all four order strings, so
                                // initBootOrderNumber equals newBootOrderNumber until the user
                                // edits the row.
                                startingBootOrder = bootSequenceCounter;
                                bootobj.bootOrderSortNumber = bootSequenceCounter;

                                bootobj.bootorderCheckboxChecked = "True";                  // set checkbox to "checked"
                                bootobj.uiBootOrderNumber = startingBootOrder.ToString();
                                // initBootOrderNumber is never changed after load.
                                // CreateTasksForBootOrder compares it with newBootOrderNumber to
                                // decide whether any task is needed at all.
                                bootobj.initBootOrderNumber = startingBootOrder.ToString();
                                bootobj.newBootOrderNumber = startingBootOrder.ToString();
                                bootobj.prevBootOrderNumber = startingBootOrder.ToString();


                                numOSLoadersFoundInBootSequence++;

                                _recovery.logger.LogMessage("UI: Set Boot Order: Found an OS Loader that's in the boot sequence - GUID = {0}, order in boot sequence = {1}, OSLoader loop count = {2}",
                                                                bcdObjectFromOSLoader.Id,
                                                                bootSequenceCounter,
                                                                OSLoaders_counter);

                                bootSequenceObjectFound = true;
                                break;   // get out of this loop - go process next OS Loader in the OSLoaders list
                            }
                            else
                            {
                                // no match yet, just go to the next boot sequence in the seqence list and check it
                                _recovery.logger.LogMessage("UI: Set Boot Order - This OS Loader isn't in the boot sequence. (OSLoader loop count = {0})", OSLoaders_counter);

                            }
                        }   // end foreach() loop to check boot sequence values for match
                    }

                    if (!bootSequenceObjectFound)
                    {
                        // no match to what's in the boot sequence, leave checkbox unchecked
                        bootobj.bootorderCheckboxChecked = "False";
                        // 99 is only a sort key that places unsequenced loaders last. It is never
                        // shown, because the text boxes stay empty for these rows.
                        bootobj.bootOrderSortNumber = 99;

                        // empty the box since this OS isn't in the boot sequence yet
                        bootobj.uiBootOrderNumber = "";
                        bootobj.initBootOrderNumber = "";
                        bootobj.newBootOrderNumber = "";
                        bootobj.prevBootOrderNumber = "";
                    }

                    bootobj.BCDObjectBeingActedOn = bcdObjectFromOSLoader;
                    bootobj.Description = bcdObjectFromOSLoader.Description;

                    _recovery.logger.LogMessage("UI: Set Boot Order - Description of OS Loader being looked in loop count {0} is: {1}",
                                                OSLoaders_counter, bcdObjectFromOSLoader.Description);

                    bootobj.deviceFriendlyName = bcdObjectFromOSLoader.FriendlyName;
                    string temporaryStr = null;

                    // wim info 
                    wimInfoString = GetWimInfo(oSLoader_guid);

                    temporaryStr = oSLoader.Device.ToString();
                    temporaryStr += wimInfoString;      // add in the wim info, if present
                    
                    bootobj.DeviceName = temporaryStr;
                    bootobj.DevicePath = oSLoader.Path.ToString();

                    // add this info to the list to be sorted by index
                    listOfBV.Add(bootobj);

                    OSLoaders_counter++;

                }   // end foreach() loop to display discovered OS from the BCD Store
            }
            else
            {
                MessageBox.Show("The data needed to perform this task is not available to this function. As a result the boot order is not able to be set.\nPlease click the 'Start Over' button to try again. If this error persists please contact support.",
                                "Set Boot Order - Get OS Loaders",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                if (_recovery.logger != null)
                {                                    
                    string h = "";
                    if (_recovery != null)
                    {
                        if (_recovery.Machines != null)
                        {
                            if (_recovery.Machines.BCDStore != null)
                            {
                                if (_recovery.Machines.BCDStore.BootManager != null)
                                {
                                    // This walks the same null chain as the guard above and logs
                                    // the first link that was null.
                                    if (_recovery.Machines.BCDStore.BootManager.BootSequence == null)
                                    {
                                        h = "_recovery.Machines.BCDStore.BootManager.BootSequence";
                                    }
                                    else
                                    {
                                        // shouldn't get here
                                        h = "???";
                                    }
                                }
                                else
                                {
                                    h = "_recovery.Machines.BCDStore.BootManager";
                                }
                            }
                            else
                            {
                                h = "_recovery.Machines.BCDStore";
                            }
                        }
                        else
                        {
                            h = "_recovery.Machines";
                        }
                    }

                    else
                    {
                        h = "_recovery";
                    }

                    _recovery.logger.LogMessage("UI: Error: Set Boot Order: Unable to get OS Loaders from BCD Store. '{0}' was null!",
                                                h,
                                                LogLevel.Error);
                }

                return false;
            }

            if (listOfBV.Count > 1)
            {
                // Entries in the boot sequence sort by their position (1, 2, 3...), and entries
                // outside it carry 99, so they always land after the sequenced ones. List.Sort is
                // not stable, so entries that share 99 may appear in any relative order.
                listOfBV.Sort(delegate(BootViewModel i1, BootViewModel i2){return i1.bootOrderSortNumber.CompareTo(i2.bootOrderSortNumber);});
            }
            
            foreach (BootViewModel besort in listOfBV)
            {
                BootOptionsData.Add(besort);
            }

            _recovery.logger.LogMessage("UI: Set Boot Order: Finished getting OS Loaders from BCD Store. Found {0} OS Loaders; {1} is/are in the boot sequence.",
                                        maxBootOrder, numOSLoadersFoundInBootSequence);

            return true;
        } // end method


        /// <summary>
        /// This method is used to handle any exceptions encountered in this ViewModel.
        /// In here we build a message and write it to file via the logging subsystem
        /// and to the console. If a message box text is given it is shown to the user
        /// together with the exception message.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msgBoxMessage"></param>
        public void HandleException(Exception ex, string msgBoxMessage)
        {
            string outerEx = "";
            string innerEx = "";
            string stackTrace = "";

            // This trace is captured where HandleException is called, not from the exception's own
            // stack.
            StackTrace st = new StackTrace();

            if (st != null)
            {
                stackTrace = "Stack trace : " + st.ToString();
            }

            if (ex != null)
            {
                outerEx = ex.Message;
                Exception inEx = ex.InnerException;

                // Messages of the whole InnerException chain are appended outermost first, so
                // nested causes all reach the log.
                while (inEx != null)
                {
                    innerEx += " Inner exception : ";
                    innerEx += inEx.Message;

                    inEx = inEx.InnerException;
                }
            }

            string exception = "UI: Exception encountered in ImageRecovery UI on Set Boot Order page: " + outerEx + " " + innerEx + " " + stackTrace;

            // write to log file
            if (_recovery.logger != null)
            {
                _recovery.logger.LogMessage(exception, LogLevel.Error);

            }

            // write to terminal/console too
            Console.WriteLine(exception);

            // Put up a message box to the user if it was used
            if (msgBoxMessage != null && msgBoxMessage.Length > 0)
            {
                // we want to show the exception message, 
                if (ex.Message.Length > 0)
                {
                    msgBoxMessage = msgBoxMessage + "\nSpecific error was: " + ex.Message;
                }

                // Put up the error message
                System.Windows.Forms.MessageBox.Show(msgBoxMessage,
                                                    "TelriRo - Set Boot Order Page",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
            }
        } // end method


        /// <summary>
        /// Updates the OS Loaders in the BCD Store.
        /// </summary>
        public void UpdateOSLoadersToBCDStore()
        {

        }

        public void BasicUploadFileToServer()
        {
            string USERNAME = "administrator";
            string PASSWORD = "<password>";
            NetworkCredential myNetworkCredential =
            new NetworkCredential(USERNAME, PASSWORD);
            WebClient wbClnt = new WebClient();
            wbClnt.Credentials = myNetworkCredential;

            wbClnt.UploadFileCompleted +=
            new UploadFileCompletedEventHandler(UploadCompleteCallback);

            Uri destinationFilePath = new Uri("http://uploads.example/TelriRoLogs/");

            string md = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string sourceProgramLogFilePath = md + "\\TelriRoRecovery.log";
            string userFilePath = md + "\\Pat.log";

            // File.Copy throws when the target file already exists, so a second call fails before
            // the upload starts.
            File.Copy(sourceProgramLogFilePath, userFilePath);

            try
            {
                wbClnt.UploadFileAsync(destinationFilePath, userFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UploadCompleteCallback(Object sender, AsyncCompletedEventArgs e)
        {
            Exception exception = e.Error;
            if (exception != null)
            {
                // Error uploading the file
                System.Windows.Forms.MessageBox.Show(exception.Message, "Error uploading the file");
            }
            else
            {
                // upload successful
                System.Windows.Forms.MessageBox.Show("Upload complete!");
            }

            (sender as WebClient).Dispose();
        }


        /// <summary>
        /// Shows the drives in the computer.
        /// </summary>
        public void GetDrivesConnectedToComputer()
        {
            DriveInfo[] stuff = DriveInfo.GetDrives();

            foreach (DriveInfo d in stuff)
            {
                string green = d.AvailableFreeSpace.ToString();
                string faq = d.DriveFormat;
                // The value is cast to DirectoryInfo, which is already the type RootDirectory
                // returns. Size, label and format are read before IsReady is checked, and these
                // properties throw on a drive that is not ready.
                DirectoryInfo part = (DirectoryInfo)d.RootDirectory;
                string nv = d.VolumeLabel;
                string dvStr = d.TotalSize.ToString();
                string stvd = "Not Ready";

                if (d.IsReady)
                {
                    stvd = "Ready";
                }

                string yered = d.Name;
                string dvType = d.DriveType.ToString();

                System.Windows.Forms.MessageBox.Show("Drive Name: " + yered + "; Drive Type: " + dvType + "; Volume label: " + nv + "; State: " + stvd + "; Format: " + faq + "; Free space: " + green + "; Total size: " + dvStr);
            }
        }

        /// <summary>
        /// This method gets called when the "Set Boot Order" button is pressed by the user.
        /// In it we collect and create the ui objects for the disks and their partitions
        /// on the recovery machine.
        /// </summary>
        public void BuildVMData()
        {
            try
            {
                if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - Starting BuildVMData() for Set Boot Order screen....");
                }

                // get disks
                uint instanceCounter = 0;   // keeps track of the disk we added, set to the next slot that'll we use

                // The wait cursor is cleared in finally so that it is reset even when disk
                // enumeration throws.
                Mouse.OverrideCursor = Cursors.Wait;

                Collection<DiskViewModel<uint>> retdiskVMs1;
                double containerWidth = 810.0;

                // GetMachine is called on the Recovery type, not on _recovery. Disks are then read
                // from _recovery.Machines.
                bool gotMachine = Recovery.GetMachine();

                if (gotMachine)
                {
                    retdiskVMs1 = new Collection<DiskViewModel<uint>>();

                    if (_recovery.Machines != null)
                    {
                        IDisk[] aCollOfDisks = _recovery.Machines.GetDisks();
                        foreach (IDisk d1 in aCollOfDisks)
                        {
                            // Pass in the whole collection of partitions on the disk
                            IDiskSegment[] aCollOfPartitionsOnDisk = d1.GetDiskSegments();

                            // instanceCounter gives each disk view model its index in the order
                            // GetDisks returns. instanceCounter2 restarts at 0 for every disk.
                            DiskViewModel<uint> ff1 = new DiskViewModel<uint>(d1,
                                                                            instanceCounter,
                                                                            containerWidth,
                                                                            aCollOfPartitionsOnDisk.Length,
                                                                            _recovery);

                            uint instanceCounter2 = 0;   // keeps track of the partition we added, set to the next slot that'll we use
                            foreach (IDiskSegment dP1 in aCollOfPartitionsOnDisk)
                            {
                                DiskSegmentViewModel<uint> partitionVM1 = new DiskSegmentViewModel<uint>(ref ff1,
                                                                                                        dP1,
                                                                                                        instanceCounter2,
                                                                                                        containerWidth,
                                                                                                        aCollOfPartitionsOnDisk.Length,
                                                                                                        _recovery);
                                ff1.PartitionVMs.Add(partitionVM1);
                                instanceCounter2++;
                            }

                            // retdiskVMs1 is filled but not stored anywhere, so these view models
                            // are discarded when the method returns.
                            retdiskVMs1.Add(ff1);
                            instanceCounter++;
                        }
                    }
                    else if (_recovery.logger != null)
                    {
                        _recovery.logger.LogMessage("UI: Set Boot Order - BuildVMData() for Set Boot Order screen - _recovery.Machines = null.",
                                                    LogLevel.Error);
                    }
                }
                else if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - BuildVMData() for Set Boot Order screen - GetMachine() returned false, can't build machine.",
                                                LogLevel.Error);
                }

                if (_recovery.logger != null)
                {
                    _recovery.logger.LogMessage("UI: Set Boot Order - Finished BuildVMData() for Set Boot Order screen. Found {0} disks",
                                                instanceCounter);
                }
            }
            catch (Exception ex)
            {
                _recovery.logger.LogMessage("UI: Exception error in ImageRecovery UI - Set Boot Order Page - BuildVMData method.",
                                            LogLevel.Error);

                string exceptionString = null;
                exceptionString = "Exception error in ImageRecovery UI - Set Boot Order Page - BuildVMData method.";
                HandleException(ex, exceptionString);
            }
            finally
            {
                // done, open the mouse cursor back up 
                Mouse.OverrideCursor = null;
            }

        } // end method
        #endregion
        #endregion

        #region protected interface
        /// <summary>
        /// This method is called when the ViewModel determins the users choices are sufficient
        /// to move on in the flow. In this method we create and run the task that sets
        /// the boot order the user selected.
        /// </summary>
        /// <returns>true if the choice was proceeded, false if something keep them from leaving</returns>
        internal override bool CanMoveToNextPageProceed()
        {
            // Leaving forward creates and runs the boot-order task. A false result keeps the
            // wizard on this page.
            return CreateTasksForBootOrder();

        } // end method
        #endregion

        #region private interface

        /// <summary>
        /// Method to walk the disks and disk segments of the recovery machine and
        /// mark the disk segments that are mapped to an image volume.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private string GetWimInfo2(Guid guid)
        {
            string message = "";

            if (_recovery.Machines != null)
            {
                // get disks
                IDisk[] aCollOfDisks = _recovery.Machines.GetDisks();
                uint instanceCounterWi = 0;   // keeps track of the disk we added, set to the next slot that'll we use
                
                foreach (IDisk d1 in aCollOfDisks)
                {
                    // Pass in the whole collection of partitions on the disk
                    IDiskSegment[] seg = d1.GetDiskSegments();

                    double containerWidth = 810.0;
                    DiskViewModel<uint> disk = new DiskViewModel<uint>(d1,
                                                                    instanceCounterWi,
                                                                    containerWidth,
                                                                    seg.Length,
                                                                    _recovery);

                    uint instanceCounter2 = 0;   // keeps track of the partition we added, set to the next slot that'll we use
                    foreach (IDiskSegment dP1 in seg)
                    {
                        DiskSegmentViewModel<uint> partitionVM1 = new DiskSegmentViewModel<uint>(ref disk,
                                                                                                 dP1,
                                                                                                 instanceCounter2,
                                                                                                 containerWidth,
                                                                                                 seg.Length,
                                                                                                 _recovery);

                        if (partitionVM1 != null && partitionVM1.VolumeRef != null)
                        {
                            // A partition counts as mapped exactly when its volume has an image
                            // volume. The view model is then built and dropped, and the method
                            // always returns an empty string.
                            partitionVM1.IsMapped = (bool)(partitionVM1.VolumeRef.ImageVolume == null ? false : true);

                            partitionVM1.MappedImageVolume = partitionVM1.VolumeRef.ImageVolume;
                            IImageVolume x = partitionVM1.MappedImageVolume;
                        }
                    }
                }
            }

            return message;
        }

       
        /// <summary>
        /// Method to get the wim volume's information. It traverses the disks and disk
        /// segments of the wizard and, for the segment whose BCD application matches the
        /// guid passed in, builds a text with the backup set, drive letter, drive label
        /// and machine of the mapped image volume.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private string GetWimInfo(Guid guid)
        {
            int discParentCounter = 0;
            int discSegmentCounter = 0;
            int isoFileCounter = 0;
            bool mappedIsNull = false;

            string message = "";

            if (_parent != null)
            {
                foreach (DiskViewModel<uint> childDVM in _parent.DiskDrives)
                {
                    discParentCounter++;
                    discSegmentCounter = 0;

                    foreach (DiskSegmentViewModel<uint> childDSVM in childDVM.PartitionVMs)
                    {
                        discSegmentCounter++;

                        if (childDSVM.MappedImageVolumeVM != null)
                        {
                            if (_recovery.logger != null)
                            {
                                _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found MappedImageVolumeVM at discIndex {0}  and discSegmentIndex {1}",
                                                                discParentCounter, discSegmentCounter);
                            }

                            mappedIsNull = true;

                            if (childDSVM.VolumeRef != null)
                            {
                                IBCDApplication[] bcdApp = childDSVM.VolumeRef.GetBCDApplications();

                                if (_recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found MappedImageVolumeVM at discIndex {0}  and discSegmentIndex {1} and VolumeRef is not null!",
                                                                    discParentCounter, discSegmentCounter);
                                }
                            }
                            else
                            {
                                if (_recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found MappedImageVolumeVM at discIndex {0} and discSegmentIndex {1} and VolumeRef IS null!",
                                                                    discParentCounter, discSegmentCounter,
                                                                    LogLevel.Error);
                                }
                            }
                        }

                        if (childDSVM.VolumeRef != null)
                        {
                            if (childDSVM.VolumeRef.ImageVolume != null)
                            {
                                if (_recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - There IS a VolumeRef: Found Sams ImageVolume at discIndex {0} and discSegmentIndex {1}",
                                                                    discParentCounter, discSegmentCounter);
                                }
                            }

                            {
                                // member of an image volume, get the associated backup set
                                IBCDApplication[] bcdAppArr = null;
                                try
                                {
                                    bcdAppArr = childDSVM.VolumeRef.GetBCDApplications();
                                }
                                catch (Exception ex)
                                {
                                    if (_recovery.logger != null)
                                    {
                                        _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Exception Error - GetBCDApplications method threw an exception while trying to get wim data.");
                                    }

                                    string err = "Error trying to retreive wim information to display on Set Boot Order page. Please try again by clicking the 'Back' button.";
                                    HandleException(ex, err);
                                    // On an exception the walk stops, and any text built from
                                    // earlier segments is returned.
                                    return message;
                                }

                                isoFileCounter = 0;
                                bool found = false;

                                foreach (IBCDApplication element in bcdAppArr)
                                {
                                    found = true;
                                    isoFileCounter++;

                                    IBCDObject bcdObject = element as IBCDObject;
                                    Guid recoverVolumeID = bcdObject.Id;

                                    // mappedIsNull is set when a segment has a mapped image volume
                                    // and cleared as soon as any BCD application is iterated.
                                    // Nothing reads it afterwards.
                                    if (mappedIsNull)
                                    {
                                        mappedIsNull = false;
                                    }

                                    // When several segments hold the same guid, the last match
                                    // overwrites message, so the text shown comes from the last
                                    // disk and segment walked.
                                    if (recoverVolumeID == guid)
                                    {
                                        if (childDSVM.MappedImageVolumeVM != null)
                                        {
                                            // Drive Letter
                                            string driveLetter = childDSVM.MappedImageVolumeVM.DriveLetter;

                                            // Drive Label
                                            string driveLabel = childDSVM.MappedImageVolumeVM.Label;

                                            // Drive Size
                                            string driveSize = childDSVM.MappedImageVolumeVM.Size.ToString();

                                            // Backup Set name
                                            string backupSetName = childDSVM.MappedImageVolumeVM.MachineVM.ImageProfileVM.Name;

                                            // Machine Name
                                            string MachineName = childDSVM.MappedImageVolumeVM.MachineVM.Name;

                                            // path of the image file of the mapped volume
                                            string IsoWimFilePath = childDSVM.MappedImageVolumeVM.Volume.ImageFile.Path;

                                            // concat the stuff to be displayed, we'll append to the end of the OS device name
                                            message = "\n" + 
                                                      "\n" + 
                                                      "This volume was restored from Backup set:" +
                                                      "\n" + 
                                                      backupSetName + 
                                                      "\n" + 
                                                      "Original Backup Drive: " +  driveLetter +
                                                      "\n" + 
                                                      "Original Drive Label: " + driveLabel +
                                                      "\n" + 
                                                      "Original Machine: " + MachineName;


                                            if (_recovery.logger != null)
                                            {
                                                _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found matching GUIDs - backup set name is {0}",
                                                                                backupSetName);
                                            }
                                        }
                                        else if (_recovery.logger != null)
                                        {
                                            _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found matching GUIDs but MappedImageVolumeVM is null!! discIndex = {0} and discSegmentIndex = {1}",
                                                                            discParentCounter, discSegmentCounter,
                                                                            LogLevel.Error);
                                        }
                                    }
                                }

                                if (!found && _recovery.logger != null)
                                {
                                    _recovery.logger.LogMessage("UI: Set Boot Order-GetWimInfo - Found VolumeRef but there were NO IBCDApps!! discIndex = {0}, discSegmentIndex = {1}",
                                                                    discParentCounter, discSegmentCounter,
                                                                    LogLevel.Error);
                                }
                            }
                        }
                    }
                }
            }

            return message;
        } // end method


        /// <summary>
        /// Prepares a text message for the task state based on the task state input
        /// </summary>
        /// <param name="bootOrderTaskState"></param>
        /// <returns></returns>
        private string GetTaskState(TaskState bootOrderTaskState)
        {
            string message = "";

            switch (bootOrderTaskState)
            {
                case TaskState.Cancelled:
                    message = "Cancelled";
                    break;

                case TaskState.Committed:
                    message = "Committed";
                    break;

                case TaskState.Done:
                    message = "Done";
                    break;

                case TaskState.Failed:
                    message = "Failed";
                    break;

                case TaskState.NeedsConfirmation:
                    message = "NeedsConfirmation";
                    break;

                case TaskState.NotAllowed:
                    message = "NotAllowed";
                    break;

                case TaskState.NotTried:
                    message = "NotTried";
                    break;

                case TaskState.Ready:
                    message = "Ready";
                    break;

                case TaskState.Undone:
                    message = "Undone";
                    break;

                default:
                    message = "UNKNOWN_STATE";
                    break;
            }

            return message;
        } // end method
        #endregion

        #region member variables
        private Recovery _recovery;
        
        /// <summary>
        /// The user can assign the volume from this UI page which also allows them
        /// to specify the boot priority of the volume. This
        /// value hods the value of the starting boot priority
        /// </summary>
        private short startingBootOrder = 1;

        /// <summary>
        /// Holds the largest boot order number we can display
        /// </summary>
        private int maxBootOrder;


        BootViewModel bootobj;
        private IBCDApplication[] OSLoaders;
        private List<IBCDObject> myIBCDObjectList;

        // flag to mark if the user chaanges the boot order so we can
        // ignore the original boot order in the state file and 
        // override it with their changes
        private bool bootOrderChangedFlag;

        private RecoveryWizardViewModel _parent = null;
        string wimInfoString = null;

        /// <summary>
        /// Counter to hold the number of OS Loaders we found in the boot sequence
        /// </summary>
        private short numOSLoadersFoundInBootSequence = 0;

        #endregion
    }   // end class
}   // end namespace
