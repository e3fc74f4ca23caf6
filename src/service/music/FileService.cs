/*
 * Exposes the shared MusicDb held in StaticStore; replacing it drops all undo history and resets
 * the undo pointer before calling Commit.
 */
using Scorerol.dataStore;

namespace Scorerol.service.music
{
    public class FileService : ChangeService
    {
        public static MusicDb GetDb()
        {
            return StaticStore.DbInstance;
        }

        public static void SetDb(MusicDb db)
        {
            StaticStore.DbInstance = db;

            // Undoで戻せない部分はHistoryをクリアしておく
            StaticStore.History.Clear();
            StaticStore.NextUndoPointer = -1;
            Commit();
        }
    }
}
