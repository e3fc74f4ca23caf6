/*
 * Moves through the list of song snapshots kept in StaticStore, where NextUndoPointer marks the
 * snapshot in use. Undo and Redo replace the live database with a copy of the neighbouring
 * snapshot. The saved flag and the pointer together decide whether the song may be dropped without
 * asking.
 */
using Scorerol.dataStore;

namespace Scorerol.service.music
{
    /// <summary>
    /// アンドゥ、リドゥおよび、編集完了後の状態遷移を監視するクラス
    /// </summary>
    public class HistoryService : MusicServiceBase
    {
        public static void Redo()
        {
            // A copy is installed so that later edits leave the stored snapshot unchanged; call
            // this only while CanRedo is true.
            StaticStore.DbInstance = (MusicDb)StaticStore.History[StaticStore.NextUndoPointer + 1].Copy();
            StaticStore.NextUndoPointer++;
        }
        public static void Undo()
        {
            StaticStore.DbInstance = (MusicDb)StaticStore.History[StaticStore.NextUndoPointer - 1].Copy();
            StaticStore.NextUndoPointer--;
        }

        public static bool CanRedo()
        {
            return StaticStore.NextUndoPointer < StaticStore.History.Count - 1;
        }

        public static bool CanUndo()
        {
            return StaticStore.NextUndoPointer >= 1;
        }

        public static bool IsfileClosable()
        {//保存済みか、Undoで履歴の先頭まで戻っているならTrue
            return StaticStore.fileClosable 
                || (StaticStore.NextUndoPointer == 0 && StaticStore.History.Count < 500);
        }

        public static void SetfileClosable(bool val)
        {
            StaticStore.fileClosable = val;
        }
    }
}
