/*
 * Holds process-wide mutable state as public static fields: the current GeneralStatus, the MusicDb
 * being edited, a list of MusicDb snapshots and an index into it starting at -1.
 */
using System.Collections.Generic;

namespace Scorerol.dataStore {
	/// <summary>
	/// 大域変数の置き場。
	/// </summary>
	public static class StaticStore {
		/// <summary>
        /// GeneralStatusクラス。
		/// </summary>
        /// <remarks>
        /// 画面表示状況や編集状態を格納する。
		/// </remarks>
        public static GeneralStatus AppModel = new GeneralStatus();

        public static MusicDb DbInstance = new MusicDb();

        public static List<MusicDb> History = new List<MusicDb>();

        public static int NextUndoPointer = -1;

        public static bool fileClosable = true;
    }
}
