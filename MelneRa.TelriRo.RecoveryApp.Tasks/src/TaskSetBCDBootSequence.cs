/*
 * Replaces the boot sequence and display order lists of a BCD store's boot manager with a chosen
 * list of OS loader applications, as a task that can be undone. The store and the new sequence
 * come from delegates, which either wrap the constructor's values or are passed in directly, and
 * are read through properties that keep only OS loader entries and wrap foreign exceptions.
 * CheckAllowed caches those values, rejects missing or empty input, and applies the change to a
 * scratch pad copy of the machine model. DoTask applies the same change to the Machine model while
 * saving the old lists, and UndoTask writes the saved lists back. DoTask writes the sequence
 * cached by CheckAllowed, so the filtered sequence is used only when CheckAllowed has run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// Task that edits the boot manager's boot sequence and display order lists so that both match
    /// one list of OS loader objects, and can undo the edit.
    /// </summary>
    public class TaskSetBCDBootSequence : TaskBase
    {
        #region Private/Protected Members

        /// <summary>
        /// Supplies the store on each read of BCDStore; with the public constructor it reads the
        /// targetBCDStore field, so it returns whatever that field holds at call time.
        /// </summary>
        private Func<IBCDStore> targetBCDStoreFunc;
        /// <summary>
        /// Supplies the raw sequence on each read of BootSequence; with the public constructor it
        /// reads the newBootSequence field, which CheckAllowed later overwrites with the filtered
        /// list.
        /// </summary>
        private Func<List<IBCDObject>> newBootSequenceFunc;
        /// <summary>
        /// Cached by CheckAllowed from BCDStore; CheckAllowed passes it to new list elements it
        /// creates in the scratch pad.
        /// </summary>
        private IBCDStore targetBCDStore;
        /// <summary>
        /// Cached by CheckAllowed; left null when the store is null, because reading BCDBootManager
        /// then would fail.
        /// </summary>
        private BCDBootManagerApplication targetBCDBootManager;
        /// <summary>
        /// Holds the sequence that DoTask writes; it is the filtered OS loader list only after
        /// CheckAllowed has run.
        /// </summary>
        private List<IBCDObject> newBootSequence;
        /// <summary>
        /// Filled by DoTask with the boot manager's previous boot sequence, in order, so that
        /// UndoTask can restore it; UndoTask empties it afterwards.
        /// </summary>
        private List<IBCDObject> originalBootSequence;
        /// <summary>
        /// Filled by DoTask with the previous display order, in order, for UndoTask to restore;
        /// UndoTask empties it afterwards.
        /// </summary>
        private List<IBCDObject> originalDisplayOrder;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor will use the volume to restore of the passed in 
        /// image volume.
        /// </summary>
        /// <param name="volumeToRestore">The volume to restore.</param>
        /// <param name="targetBCDStore">The BCD store to change.</param>
        /// <param name="newBootSequence">The new boot sequence.</param>
        /// <param name="machine">The workspace machine.</param>
        public TaskSetBCDBootSequence(IImageVolume volumeToRestore,
            IBCDStore targetBCDStore, List<IBCDObject> newBootSequence, IMachine machine) :
            base(volumeToRestore, machine)
        {
            this.targetBCDStore = targetBCDStore;
            this.newBootSequence = newBootSequence;
            this.targetBCDBootManager = null;
            // Both lambdas read the fields at call time instead of capturing the arguments, so
            // CheckAllowed's later reassignment of these fields is what BCDStore and BootSequence
            // then return.
            targetBCDStoreFunc = () => { return this.targetBCDStore; };
            newBootSequenceFunc = () => { return this.newBootSequence; };
            originalBootSequence =
                new List<IBCDObject>();
            originalDisplayOrder =
                new List<IBCDObject>();
        }

        /// <summary>
        /// This constructor takes the BCD store and boot sequence as delegates
        /// and uses the passed in scratch pad machine.
        /// </summary>
        /// <param name="volumeToRestore">The volume to restore.</param>
        /// <param name="targetBCDStoreFunc">Supplies the BCD store to change.</param>
        /// <param name="newBootSequenceFunc">Supplies the new boot sequence.</param>
        /// <param name="machine">The machine.</param>
        /// <param name="scratchPad">The scratch pad machine.</param>
        internal TaskSetBCDBootSequence(IImageVolume volumeToRestore,
            Func<IBCDStore> targetBCDStoreFunc, Func<List<IBCDObject>> newBootSequenceFunc,
            IMachine machine, IMachine scratchPad) :
                base(volumeToRestore, machine, scratchPad)
        {
            this.targetBCDStoreFunc = targetBCDStoreFunc;
            this.newBootSequenceFunc = newBootSequenceFunc;
            // Left null until CheckAllowed caches the delegate's value.
            targetBCDStore = null;
            targetBCDBootManager = null;
            // Starts empty rather than null; if DoTask ran before CheckAllowed, it would clear
            // both lists and add nothing.
            newBootSequence = new List<IBCDObject>();
            originalBootSequence =
                new List<IBCDObject>();
            originalDisplayOrder =
                new List<IBCDObject>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the BCD store to change.
        /// </summary>
        public IBCDStore BCDStore
        {
            get
            {
                try
                {
                    // An TelriRoException from the delegate is passed on unchanged. Any other
                    // exception is wrapped, so callers only see TelriRo exception types.
                    return targetBCDStoreFunc();
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new TelriRoException("Accessing the target BCD store in set BCD boot order task.", ex);
                }
            }
        }

        /// <summary>
        /// Gets the BCD store's boot manager.
        /// </summary>
        internal BCDBootManagerApplication BCDBootManager
        {
            get
            {
                BCDBootManagerApplication bootManager =
                    null;
                try
                {
                    // If BCDStore returns null, the GetApplications call below throws, and the
                    // exception is wrapped as UnexpectedExceptionCaughtException; CheckAllowed
                    // avoids this by checking the store first.
                    IBCDStore store =
                        this.BCDStore;
                    foreach (IBCDApplication application in
                        store.GetApplications())
                    {
                        // Takes the first application with the BootManager type and stops. If that
                        // object is not a BCDBootManagerApplication, the cast gives null and no
                        // later application is tried; a store with no boot manager also gives
                        // null.
                        if (application.ApplicationType ==
                            BCDApplicationType.BootManager)
                        {
                            bootManager =
                                application as
                                BCDBootManagerApplication;
                            break;
                        }
                    }
                    return
                        bootManager;
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new UnexpectedExceptionCaughtException(
                        "Accessing the BCD boot manager in BCD set boot order task.", ex);
                }
            }
        }

        /// <summary>
        /// Gets the new BCD boot sequence.  Only OS loader applications will be
        /// used.
        /// </summary>
        public List<IBCDObject> BootSequence
        {
            get
            {
                // A new list is built on each read, so callers may change the result without
                // touching the task's state, and each read calls the delegate again.
                List<IBCDObject> bootSequence =
                    new List<IBCDObject>();
                try
                {
                    // A null list from the delegate makes the foreach throw, and the catch below
                    // wraps that as UnexpectedExceptionCaughtException.
                    List<IBCDObject> objects =
                        newBootSequenceFunc();
                    foreach(IBCDObject currentObject in
                        objects)
                    {
                        // The "as" cast keeps the order of the OS loader entries and drops null
                        // entries and any other object kind; for example [loader A, boot manager,
                        // loader B] becomes [A, B].
                        BCDOSLoaderApplication osLoader =
                            currentObject as
                            BCDOSLoaderApplication;
                        if (osLoader != null)
                        {
                            bootSequence.Add(currentObject);
                        }
                    }
                    return
                        bootSequence;
                }
                catch (TelriRoException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new UnexpectedExceptionCaughtException(
                        "Accessing the list of BCD OS loader applications in set boot order task.", ex);
                }
            }
        }

        #endregion

        #region ITask Members

        internal override bool CheckAllowed()
        {
            try
            {
                // Each property read calls the delegates again; caching here fixes the values that
                // DoTask and UndoTask later use.
                targetBCDStore =
                    BCDStore;
                targetBCDBootManager =
                    targetBCDStore == null ? null : BCDBootManager;
                newBootSequence =
                    BootSequence;
                // These re-read the properties rather than the cached fields. BootSequence never
                // returns null, because it builds a new list or throws, so only a missing store or
                // boot manager reaches this branch.
                if (this.BCDStore == null    ||
                    this.BCDBootManager == null   ||
                    BootSequence == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return
                        false;
                }
                // An input with no OS loaders, such as an empty list or one holding only
                // non-loader objects, is filtered to an empty list and rejected here.
                if (BootSequence.Count <= 0)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.NoOSLoadersSelectedForBooting);
                    return
                        false;
                }
                // A missing scratch pad is created as a clone of Machine, so the preview edit
                // below never touches the Machine model itself.
                if (this.ScratchPad == null)
                {
                    this.ScratchPad =
                        this.Machine.Clone();
                }
                // Locates the scratch pad's copy of the boot manager, so the planned change is
                // made there; DoTask repeats the same steps against Machine.
                BCDBootManagerApplication targetManager =
                    DiskManagementUtility.FindMatchingBCDApplicationIn(this.BCDBootManager, this.ScratchPad) as
                    BCDBootManagerApplication;
                if (targetManager == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD boot manager in task workspace.");
                }
                bool
                    returnBool =
                        true;
                IBCDElement
                    bootElement =
                    null,
                    displayElement =
                    null;
                // Scans for the two list elements and stops once both are found. Until then, a
                // later element with the same datatype replaces the earlier one.
                foreach (IBCDElement element in
                    targetManager.Properties)
                {
                    if (bootElement != null &&
                        displayElement != null)
                    {
                        break;
                    }
                    if (element.Datatype == 0x24000002u)
                    {
                        bootElement =
                            element;
                    }
                    else if (element.Datatype == 0x24000001u)
                    {
                        displayElement =
                            element;
                    }
                }
                // A boot manager that lacks either list gets a new empty list element with the
                // datatype and name the code pairs, so the edit below always has a target.
                if (bootElement == null)
                {
                    bootElement =
                        new BCDObjectListElement(this.targetBCDStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootElement);
                }
                if (displayElement == null)
                {
                    displayElement =
                        new BCDObjectListElement(this.targetBCDStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayElement);
                }
                BCDObjectListElement
                    bootList =
                    bootElement as
                    BCDObjectListElement,
                    displayList =
                    displayElement as
                    BCDObjectListElement;
                // An element that has the right datatype but is not an object list is removed and
                // replaced by an empty object list with the same datatype.
                if (bootList == null)
                {
                    targetManager.Properties.Remove(bootElement);
                    bootList =
                        new BCDObjectListElement(this.targetBCDStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootList);
                }
                if (displayList == null)
                {
                    targetManager.Properties.Remove(displayElement);
                    displayList =
                        new BCDObjectListElement(this.targetBCDStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayList);
                }
                // Empties both lists before refilling them, so the result holds exactly the new
                // sequence and none of the old entries.
                foreach(IBCDObject currentObject in    
                    bootList.Value)
                {
                    bootList.RemoveObject(currentObject);
                }
                foreach (IBCDObject currentObject in
                     displayList.Value)
                {
                    displayList.RemoveObject(currentObject);
                } 
                // Both lists get the same objects in the same order; for a sequence [A, B], both
                // the boot sequence and the display order become [A, B].
                foreach(IBCDObject currentObject in
                    newBootSequence)
                {
                    bootList.AddObject(currentObject);
                    displayList.AddObject(currentObject);
                }
                // Reaching this point always records a confirmation reason, so a change that
                // passes the checks asks for confirmation before it runs.
                AddReasonNeedsConfirmation(ReasonNeedsConfirmation.BootSequenceChange);
                return
                    returnBool;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Checking if a change of BCD boot sequence and display order are allowed.", ex);
            }
        }

        internal override bool CheckNeedsConfirmation()
        {
            // The task needs confirmation if any child is waiting for confirmation; otherwise the
            // result comes from the task's own flag, which CheckAllowed sets by adding a reason.
            foreach(ITask child in
                this.GetChildren())
            {
                if (child.CurrentState == TaskState.NeedsConfirmation)
                {
                    return
                        true;
                }
            }
            return
                this.NeedsConfirmation;
        }

        internal override void DoTask()
        {
            try
            {
                // The boot manager is found through the Machine model here, not the scratch pad,
                // so this is the edit that takes effect; each step mirrors CheckAllowed.
                BCDBootManagerApplication targetManager =
                    DiskManagementUtility.FindMatchingBCDApplicationIn(this.BCDBootManager, this.Machine) as
                    BCDBootManagerApplication;
                if (targetManager == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD boot manager in the platform model.");
                }
                // The matching store in Machine becomes the owner of any list element created
                // below, so new elements belong to the same model as the boot manager.
                BCDStore targetStore =
                    DiskManagementUtility.FindMatchingBCDStoreIn(this.BCDStore, this.Machine) as
                    BCDStore;
                if (targetStore == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD store in the platform model.");
                }
                IBCDElement
                    bootElement =
                    null,
                    displayElement =
                    null;
                // Uses the same scan as CheckAllowed, which stops once both elements have been
                // found.
                foreach (IBCDElement element in
                    targetManager.Properties)
                {
                    if (bootElement != null &&
                        displayElement != null)
                    {
                        break;
                    }
                    if (element.Datatype == 0x24000002u)
                    {
                        bootElement =
                            element;
                    }
                    else if (element.Datatype == 0x24000001u)
                    {
                        displayElement =
                            element;
                    }
                }
                if (bootElement == null)
                {
                    bootElement =
                        new BCDObjectListElement(targetStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootElement);
                }
                BCDObjectListElement
                    bootList =
                    bootElement as
                    BCDObjectListElement;
                if (bootList == null)
                {
                    targetManager.Properties.Remove(bootElement);
                    bootList =
                        new BCDObjectListElement(targetStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootList);
                }
                if (displayElement == null)
                {
                    displayElement =
                        new BCDObjectListElement(targetStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayElement);
                }
                BCDObjectListElement
                    displayList =
                    displayElement as
                    BCDObjectListElement;
                if (displayList == null)
                {
                    targetManager.Properties.Remove(displayElement);
                    displayList =
                        new BCDObjectListElement(targetStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayList);
                }
                // Each old entry is saved before it is removed, in list order, so UndoTask can
                // rebuild the list exactly as it was.
                foreach (IBCDObject currentObject in
                    bootList.Value)
                {
                    originalBootSequence.Add(currentObject);
                    bootList.RemoveObject(currentObject);
                }
                foreach (IBCDObject currentObject in
                     displayList.Value)
                {
                    originalDisplayOrder.Add(currentObject);
                    displayList.RemoveObject(currentObject);
                }
                // Writes the cached sequence into both lists; if CheckAllowed has not run, this is
                // the unfiltered constructor list or the empty list set by the internal
                // constructor.
                foreach (IBCDObject currentObject in
                    newBootSequence)
                {
                    bootList.AddObject(currentObject);
                    displayList.AddObject(currentObject);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Changing BCD store boot sequence and display order.", ex);
            }
        }

        internal override void UndoTask()
        {
            try
            {
                // Finds the boot manager and store again in Machine instead of caching them from
                // DoTask, and rebuilds missing or wrongly typed list elements in the same way.
                BCDBootManagerApplication targetManager =
                    DiskManagementUtility.FindMatchingBCDApplicationIn(this.BCDBootManager, this.Machine) as
                    BCDBootManagerApplication;
                if (targetManager == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD boot manager in the platform model.");
                }
                BCDStore targetStore =
                    DiskManagementUtility.FindMatchingBCDStoreIn(this.BCDStore, this.Machine) as
                    BCDStore;
                if (targetStore == null)
                {
                    throw new TelriRoException(
                        "Unable to find target BCD store in the platform model.");
                }
                IBCDElement
                    bootElement =
                    null,
                    displayElement =
                    null;
                foreach (IBCDElement element in
                    targetManager.Properties)
                {
                    if (bootElement != null &&
                        displayElement != null)
                    {
                        break;
                    }
                    if (element.Datatype == 0x24000002u)
                    {
                        bootElement =
                            element;
                    }
                    else if (element.Datatype == 0x24000001u)
                    {
                        displayElement =
                            element;
                    }
                }
                if (bootElement == null)
                {
                    bootElement =
                        new BCDObjectListElement(targetStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootElement);
                }
                BCDObjectListElement
                    bootList =
                    bootElement as
                    BCDObjectListElement;
                if (bootList == null)
                {
                    targetManager.Properties.Remove(bootElement);
                    bootList =
                        new BCDObjectListElement(targetStore,
                        0x24000002u,
                        "bootsequence");
                    targetManager.Properties.Add(bootList);
                }
                if (displayElement == null)
                {
                    displayElement =
                        new BCDObjectListElement(targetStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayElement);
                }
                BCDObjectListElement
                    displayList =
                    displayElement as
                    BCDObjectListElement;
                if (displayList == null)
                {
                    targetManager.Properties.Remove(displayElement);
                    displayList =
                        new BCDObjectListElement(targetStore,
                        0x24000001u,
                        "displayorder");
                    targetManager.Properties.Add(displayList);
                }
                // Clears the current list first, so that the restored list holds only the saved
                // entries in their saved order.
                foreach (IBCDObject currentObject in
                    bootList.Value)
                {
                    bootList.RemoveObject(currentObject);
                }
                foreach (IBCDObject currentObject in
                     originalBootSequence)
                {
                    bootList.AddObject(currentObject);
                }
                foreach (IBCDObject currentObject in
                     displayList.Value)
                {
                    displayList.RemoveObject(currentObject);
                }
                foreach (IBCDObject currentObject in
                     originalDisplayOrder)
                {
                    displayList.AddObject(currentObject);
                }
                // The saved lists are emptied after restoring, so a second undo without another
                // DoTask would leave both lists empty.
                originalBootSequence.Clear();
                originalDisplayOrder.Clear();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Undoing a change of BCD boot sequence and display order.", ex);
            }
        }

        /// <summary>
        /// Nothing is done on cancel; reverting a change is handled by UndoTask.
        /// </summary>
        internal override void CancelTask()
        {
            return;
        }

        /// <summary>
        /// Nothing extra is done on confirm; DoTask makes the change by itself.
        /// </summary>
        internal override void ConfirmTask()
        {
            return;
        }

        #endregion

        #region Logger Interface Members

        internal override string CurrentConfiguration()
        {
            StringBuilder
                message =
                new StringBuilder();
            string
                returnString;
            try
            {
                // Builds one line for logging, made of the volume's drive letter (or a null or
                // empty note) followed by one " ID : " part per OS loader in the new sequence.
                message.Append("Volume to restore : ");
                if (this.VolumeToRestore == null)
                {
                    message.Append("(NULL)");
                }
                else if(string.IsNullOrEmpty(this.VolumeToRestore.DriveLetter))
                {
                    message.Append("drive letter is null or empty");
                }
                else
                {
                    message.Append(this.VolumeToRestore.DriveLetter);
                }
                message.Append("  New boot sequence -");
                // BootSequence is read again for the check and for the loop, so the delegate runs
                // twice; it never yields null, but a failing delegate throws here.
                if(this.BootSequence == null)
                {
                    message.Append("(NULL)");
                }
                else
                {
                    foreach(IBCDObject currentObject in
                        this.BootSequence)
                    {
                        // Each Id is written with the "B" format specifier, one after another,
                        // with no separator other than the " ID : " prefix.
                        message.Append(" ID : " +
                            currentObject.Id.ToString("B"));
                    }
                }
                returnString =
                    message.ToString();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Retrieving current configuration for task.", ex);
            }
            return
                returnString;
        }

        #endregion
    }
}
