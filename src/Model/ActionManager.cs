/*
 * Keeps undo and redo history for the whole project as serialized configuration strings, held in
 * one shared instance that callers reach through Instance after setting ModelRef. Before an edit,
 * pushNewActionToUndoStack stores the current state. undoAction and redoAction move the current
 * state onto the opposite stack and load the popped one. Each stack holds at most three snapshots
 * and hands the evicted oldest one to deleteActionFile.
 */
using System;
using PLCSim.Utils;

namespace PLCSim.Model
{
    public sealed class ActionManager
    {
        private static ActionManager instance = null;
        private const int maxUndoStackSize = 3;
        public PlcModel ModelRef { get; set; }
        /// <summary>
        /// While this is true, pushNewActionToUndoStack returns without recording. undoAction and
        /// redoAction hold it true while a snapshot loads, so any recording reached during the load
        /// cannot push a state or clear the redo stack.
        /// </summary>
        public bool disableActionSaveStates = false;

        public DropoutStack<string> undoStack;
        public DropoutStack<string> redoStack;

        private ActionManager()
        {
            undoStack = new DropoutStack<string>(maxUndoStackSize);
            redoStack = new DropoutStack<string>(maxUndoStackSize);
            undoStack.DropoutHandler = deleteActionFile;
            redoStack.DropoutHandler = deleteActionFile;
            clearActionFolder();
        }

        public static ActionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ActionManager();
                }
                return instance;
            }
        }

        public void pushNewActionToUndoStack()
        {
            if (disableActionSaveStates) return;
            // The push is skipped when the current state equals the newest snapshot, so repeated
            // calls with no change in between store a single entry.
            if(undoStack.Count > 0)
            {
                string projString = ConfigurationManager.getProjectConfigurationString(ModelRef);
                if (undoStack.Peek().Equals(projString))
                    return;
            }
            // A new edit starts a new history branch, so states that could have been redone are
            // thrown away.
            while(redoStack.Count > 0)
            {
                redoStack.Pop();
            }
            string projConfigJson = ConfigurationManager.getProjectConfigurationString(ModelRef);
            undoStack.Push(projConfigJson);
            updateStackCounts();
            ModelRef.PendingChanges = true;
        }

        /// <summary>
        /// Example: undo holds A, B and the project is at C. Undo pushes C onto redo, loads B, and
        /// leaves A on undo.
        /// </summary>
        public void undoAction()
        {
            if (undoStack.Count == 0) return;
            disableActionSaveStates = true;
            string projString = ConfigurationManager.getProjectConfigurationString(ModelRef);
            redoStack.Push(projString);
            string projConfigJson = undoStack.Pop();
            ConfigurationManager.loadProjectConfiguration(ModelRef, projConfigJson);
            ModelRef.reloadPlcProgram();
            disableActionSaveStates = false;
            updateStackCounts();
            ModelRef.PendingChanges = true;
        }

        public void redoAction()
        {
            if (redoStack.Count == 0) return;
            disableActionSaveStates = true;
            string projString = ConfigurationManager.getProjectConfigurationString(ModelRef);
            undoStack.Push(projString);
            string projConfigJson = redoStack.Pop();
            ConfigurationManager.loadProjectConfiguration(ModelRef, projConfigJson);
            ModelRef.reloadPlcProgram();
            disableActionSaveStates = false;
            updateStackCounts();
            ModelRef.PendingChanges = true;
        }

        public void clearActionFolder()
        {
        }

        public void deleteActionFile(string fileName)
        {
        }

        public void resetActionStacks()
        {
            while (undoStack.Count > 0)
            {
                undoStack.Pop();
            }

            while (redoStack.Count > 0)
            {
                redoStack.Pop();
            }
        }

        private void updateStackCounts()
        {
            ModelRef.updateProperty("undoStackCount");
            ModelRef.updateProperty("redoStackCount");
        }

    }
}
