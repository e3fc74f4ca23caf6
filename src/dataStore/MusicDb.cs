/*
 * Holds one song as an ADO.NET DataSet with six typed tables: notes, effect events, bars, tracks,
 * a song-wide setting and SysEx commands. The constructor adds a fresh instance of each table.
 * Each table's constructor fixes its name, columns and defaults, and NOTE also gets a unique
 * auto-numbered key. The properties on MusicDb find tables by that name. Each table overrides
 * NewRowFromBuilder so that NewRow yields its own row class, and each row class reads and writes
 * its columns by name with a cast to the column type. Callers create a row with the New...Row
 * method, set its fields, then add it with the Add...Row method.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace Scorerol.dataStore
{
    /// <summary>
    /// 楽曲データ。型付きDataSetとして、Undo履歴への複製と圧縮バイナリファイルへの保存を行う。
    /// Each table enumerates its typed rows; Copy and binary deserialization keep the typed tables.
    /// </summary>
    [Serializable]
    public class MusicDb : DataSet
    {
        /// <summary>
        /// Adds the six tables once. A second table with a name already present would make
        /// Tables.Add throw DuplicateNameException. The typed properties below find tables by name,
        /// so the order of these Add calls does not matter to them.
        /// </summary>
        public MusicDb()
        {
            // DataSetName becomes the root element name if the set is written as XML.
            DataSetName = "MusicDb";
            Tables.Add(new NOTEDataTable());
            Tables.Add(new EFFECTDataTable());
            Tables.Add(new BARDataTable());
            Tables.Add(new TRACKDataTable());
            Tables.Add(new SETTINGDataTable());
            Tables.Add(new SYSEXDataTable());
        }

        /// <summary>
        /// Used by binary deserialization. It adds no tables of its own and leaves restoring the
        /// schema and rows to the DataSet base constructor.
        /// </summary>
        protected MusicDb(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Each property finds its table by the TableName given in that table's constructor and
        /// casts it. If the two names differ, the lookup returns null, and a table of another class
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public NOTEDataTable NOTE { get { return (NOTEDataTable)Tables["NOTE"]; } }
        public EFFECTDataTable EFFECT { get { return (EFFECTDataTable)Tables["EFFECT"]; } }
        public BARDataTable BAR { get { return (BARDataTable)Tables["BAR"]; } }
        public TRACKDataTable TRACK { get { return (TRACKDataTable)Tables["TRACK"]; } }
        public SETTINGDataTable SETTING { get { return (SETTINGDataTable)Tables["SETTING"]; } }
        public SYSEXDataTable SYSEX { get { return (SYSEXDataTable)Tables["SYSEX"]; } }

        /// <summary>
        /// 音符。NIDは行の生成時に採番され、追加前の競合判定にも使われる。
        /// </summary>
        [Serializable]
        public class NOTEDataTable : TypedTableBase<NOTERow>
        {
            /// <summary>
            /// Some columns have no DefaultValue: TRACK_NUMBER, the two timings, VELOCITY and KEY.
            /// These hold DBNull in a new row, and reading their typed property before a value is
            /// set throws InvalidCastException.
            /// </summary>
            public NOTEDataTable()
            {
                TableName = "NOTE";
                // With the default seed 0 and step 1, the first row created gets NID 0, the next
                // 1, and so on. Unique adds a constraint, so adding a row whose NID is already in
                // the table throws ConstraintException.
                DataColumn nid = Columns.Add("NID", typeof(long));
                nid.AutoIncrement = true;
                nid.Unique = true;
                Columns.Add("TRACK_NUMBER", typeof(int));
                Columns.Add("NOTE_ON_TIMING", typeof(int));
                Columns.Add("NOTE_OFF_TIMING", typeof(int));
                // VELOCITY and KEY are sbyte, so they hold -128 to 127, and a value of 128 or more
                // cannot be stored.
                Columns.Add("VELOCITY", typeof(sbyte));
                Columns.Add("KEY", typeof(sbyte));
                // CHROMATIC_TYPE and IS_SELECTED start as 0 and false, so their getters work on a
                // new row without a prior set.
                Columns.Add("CHROMATIC_TYPE", typeof(sbyte)).DefaultValue = (sbyte)0;
                Columns.Add("IS_SELECTED", typeof(bool)).DefaultValue = false;
            }

            protected NOTEDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            /// <summary>
            /// DataTable.NewRow calls this for every row it builds, so each row of this table is a
            /// NOTERow and the cast in NewNOTERow holds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new NOTERow(builder); }

            /// <summary>
            /// The returned row is detached: the unique constraint and the table's rows see it only
            /// after AddNOTERow.
            /// </summary>
            public NOTERow NewNOTERow() { return (NOTERow)NewRow(); }
            /// <summary>
            /// Rows.Add checks the row. One already in this table, or owned by another table, is
            /// refused with ArgumentException, and a duplicate NID with ConstraintException.
            /// </summary>
            public void AddNOTERow(NOTERow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove takes the row out of the collection at once, so it is not kept as a
            /// Deleted row for change tracking.
            /// </summary>
            public void RemoveNOTERow(NOTERow row) { Rows.Remove(row); }
        }

        public class NOTERow : DataRow
        {
            internal NOTERow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each property unboxes this[name] to the exact column type. NID reads as long only
            /// because its column was created as typeof(long), so changing a column type needs the
            /// matching cast here.
            /// </summary>
            public long NID { get { return (long)this["NID"]; } set { this["NID"] = value; } }
            public int TRACK_NUMBER { get { return (int)this["TRACK_NUMBER"]; } set { this["TRACK_NUMBER"] = value; } }
            public int NOTE_ON_TIMING { get { return (int)this["NOTE_ON_TIMING"]; } set { this["NOTE_ON_TIMING"] = value; } }
            public int NOTE_OFF_TIMING { get { return (int)this["NOTE_OFF_TIMING"]; } set { this["NOTE_OFF_TIMING"] = value; } }
            public sbyte VELOCITY { get { return (sbyte)this["VELOCITY"]; } set { this["VELOCITY"] = value; } }
            public sbyte KEY { get { return (sbyte)this["KEY"]; } set { this["KEY"] = value; } }
            public sbyte CHROMATIC_TYPE { get { return (sbyte)this["CHROMATIC_TYPE"]; } set { this["CHROMATIC_TYPE"] = value; } }
            public bool IS_SELECTED { get { return (bool)this["IS_SELECTED"]; } set { this["IS_SELECTED"] = value; } }
        }

        /// <summary>
        /// コントローラ、ピッチ(-2)、テンポ(-3)のイベント。
        /// </summary>
        [Serializable]
        public class EFFECTDataTable : TypedTableBase<EFFECTRow>
        {
            /// <summary>
            /// No column is unique or keyed, so several events with the same track, number and
            /// timing can sit side by side. Only IS_SELECTED has a default, so the four int columns
            /// must be set before their getters are read.
            /// </summary>
            public EFFECTDataTable()
            {
                TableName = "EFFECT";
                Columns.Add("TRACK_NUMBER", typeof(int));
                Columns.Add("EFFECT_NUMBER", typeof(int));
                Columns.Add("TIMING", typeof(int));
                Columns.Add("VALUE", typeof(int));
                Columns.Add("IS_SELECTED", typeof(bool)).DefaultValue = false;
            }

            protected EFFECTDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            /// <summary>
            /// As in NOTE, this makes NewRow return an EFFECTRow so that NewEFFECTRow can cast it.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EFFECTRow(builder); }

            /// <summary>
            /// Returns a detached row with IS_SELECTED false and the other columns DBNull until
            /// set.
            /// </summary>
            public EFFECTRow NewEFFECTRow() { return (EFFECTRow)NewRow(); }
            public void AddEFFECTRow(EFFECTRow row) { Rows.Add(row); }
            public void RemoveEFFECTRow(EFFECTRow row) { Rows.Remove(row); }
        }

        public class EFFECTRow : DataRow
        {
            internal EFFECTRow(DataRowBuilder builder) : base(builder) { }

            public int TRACK_NUMBER { get { return (int)this["TRACK_NUMBER"]; } set { this["TRACK_NUMBER"] = value; } }
            public int EFFECT_NUMBER { get { return (int)this["EFFECT_NUMBER"]; } set { this["EFFECT_NUMBER"] = value; } }
            public int TIMING { get { return (int)this["TIMING"]; } set { this["TIMING"] = value; } }
            public int VALUE { get { return (int)this["VALUE"]; } set { this["VALUE"] = value; } }
            public bool IS_SELECTED { get { return (bool)this["IS_SELECTED"]; } set { this["IS_SELECTED"] = value; } }
        }

        /// <summary>
        /// 小節。START_TIMINGからEND_TIMINGの手前まで。
        /// </summary>
        [Serializable]
        public class BARDataTable : TypedTableBase<BARRow>
        {
            /// <summary>
            /// None of the six BAR columns has a default, so a new row must have every field set
            /// before any getter is read. No constraint ties START_TIMING to END_TIMING or makes
            /// BAR_NUMBER unique.
            /// </summary>
            public BARDataTable()
            {
                TableName = "BAR";
                Columns.Add("BAR_NUMBER", typeof(int));
                Columns.Add("START_TIMING", typeof(int));
                Columns.Add("END_TIMING", typeof(int));
                Columns.Add("HARMONEY", typeof(sbyte));
                Columns.Add("NOTE", typeof(int));
                Columns.Add("METER", typeof(int));
            }

            protected BARDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new BARRow(builder); }

            /// <summary>
            /// Returns a detached row with every column DBNull.
            /// </summary>
            public BARRow NewBARRow() { return (BARRow)NewRow(); }
            public void AddBARRow(BARRow row) { Rows.Add(row); }
            public void RemoveBARRow(BARRow row) { Rows.Remove(row); }
        }

        public class BARRow : DataRow
        {
            internal BARRow(DataRowBuilder builder) : base(builder) { }

            public int BAR_NUMBER { get { return (int)this["BAR_NUMBER"]; } set { this["BAR_NUMBER"] = value; } }
            public int START_TIMING { get { return (int)this["START_TIMING"]; } set { this["START_TIMING"] = value; } }
            public int END_TIMING { get { return (int)this["END_TIMING"]; } set { this["END_TIMING"] = value; } }
            public sbyte HARMONEY { get { return (sbyte)this["HARMONEY"]; } set { this["HARMONEY"] = value; } }
            public int NOTE { get { return (int)this["NOTE"]; } set { this["NOTE"] = value; } }
            public int METER { get { return (int)this["METER"]; } set { this["METER"] = value; } }
        }

        /// <summary>
        /// トラック。初期値はMIDIのリセット時の値(パン64、音量100、リバーブ40、コーラス0)。
        /// </summary>
        [Serializable]
        public class TRACKDataTable : TypedTableBase<TRACKRow>
        {
            /// <summary>
            /// Besides the reset values, INIT_VELOCITY and TIME default to 0. TRACK_NUMBER,
            /// PORT_NAME, CH, the three INST_ byte columns and INST_NAME have no default.
            /// </summary>
            public TRACKDataTable()
            {
                TableName = "TRACK";
                Columns.Add("TRACK_NUMBER", typeof(int));
                // A string column left unset holds DBNull, and the string cast in the PORT_NAME
                // and INST_NAME getters throws InvalidCastException on it rather than returning
                // null.
                Columns.Add("PORT_NAME", typeof(string));
                Columns.Add("CH", typeof(sbyte));
                // The three instrument columns are byte, 0 to 255, while CH is sbyte, -128 to 127.
                Columns.Add("INST_MSB", typeof(byte));
                Columns.Add("INST_LSB", typeof(byte));
                Columns.Add("INST_PROGRAM_NUMBER", typeof(byte));
                Columns.Add("INST_NAME", typeof(string));
                // The casts store each default as a byte, the column type, so the byte unboxing in
                // the getters works on a new row.
                Columns.Add("INIT_PAN", typeof(byte)).DefaultValue = (byte)64;
                Columns.Add("INIT_VOLUME", typeof(byte)).DefaultValue = (byte)100;
                Columns.Add("INIT_REVERB", typeof(byte)).DefaultValue = (byte)40;
                Columns.Add("INIT_CHORUS", typeof(byte)).DefaultValue = (byte)0;
                Columns.Add("INIT_VELOCITY", typeof(sbyte)).DefaultValue = (sbyte)0;
                Columns.Add("TIME", typeof(int)).DefaultValue = 0;
            }

            protected TRACKDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TRACKRow(builder); }

            /// <summary>
            /// Returns a detached row already holding the six defaults set above.
            /// </summary>
            public TRACKRow NewTRACKRow() { return (TRACKRow)NewRow(); }
            public void AddTRACKRow(TRACKRow row) { Rows.Add(row); }
            public void RemoveTRACKRow(TRACKRow row) { Rows.Remove(row); }
        }

        public class TRACKRow : DataRow
        {
            internal TRACKRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Like every row class here, the getters cast to the column type, so TRACK_NUMBER
            /// throws on a row where it was never set.
            /// </summary>
            public int TRACK_NUMBER { get { return (int)this["TRACK_NUMBER"]; } set { this["TRACK_NUMBER"] = value; } }
            public string PORT_NAME { get { return (string)this["PORT_NAME"]; } set { this["PORT_NAME"] = value; } }
            public sbyte CH { get { return (sbyte)this["CH"]; } set { this["CH"] = value; } }
            public byte INST_MSB { get { return (byte)this["INST_MSB"]; } set { this["INST_MSB"] = value; } }
            public byte INST_LSB { get { return (byte)this["INST_LSB"]; } set { this["INST_LSB"] = value; } }
            public byte INST_PROGRAM_NUMBER { get { return (byte)this["INST_PROGRAM_NUMBER"]; } set { this["INST_PROGRAM_NUMBER"] = value; } }
            public string INST_NAME { get { return (string)this["INST_NAME"]; } set { this["INST_NAME"] = value; } }
            public byte INIT_PAN { get { return (byte)this["INIT_PAN"]; } set { this["INIT_PAN"] = value; } }
            public byte INIT_VOLUME { get { return (byte)this["INIT_VOLUME"]; } set { this["INIT_VOLUME"] = value; } }
            public byte INIT_REVERB { get { return (byte)this["INIT_REVERB"]; } set { this["INIT_REVERB"] = value; } }
            public byte INIT_CHORUS { get { return (byte)this["INIT_CHORUS"]; } set { this["INIT_CHORUS"] = value; } }
            public sbyte INIT_VELOCITY { get { return (sbyte)this["INIT_VELOCITY"]; } set { this["INIT_VELOCITY"] = value; } }
            public int TIME { get { return (int)this["TIME"]; } set { this["TIME"] = value; } }
        }

        /// <summary>
        /// 曲全体の設定。一行だけ持つ。
        /// </summary>
        [Serializable]
        public class SETTINGDataTable : TypedTableBase<SETTINGRow>
        {
            /// <summary>
            /// INIT_TEMPO defaults to 120. The table starts with no row, so the single row exists
            /// only after NewSETTINGRow and AddSETTINGRow are called.
            /// </summary>
            public SETTINGDataTable()
            {
                TableName = "SETTING";
                Columns.Add("INIT_TEMPO", typeof(int)).DefaultValue = 120;
            }

            protected SETTINGDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SETTINGRow(builder); }

            public SETTINGRow NewSETTINGRow() { return (SETTINGRow)NewRow(); }
            public void AddSETTINGRow(SETTINGRow row) { Rows.Add(row); }
        }

        public class SETTINGRow : DataRow
        {
            internal SETTINGRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// On a new row this reads 120 from the column default.
            /// </summary>
            public int INIT_TEMPO { get { return (int)this["INIT_TEMPO"]; } set { this["INIT_TEMPO"] = value; } }
        }

        /// <summary>
        /// 曲で使うSysEx。TRACK_NUMBERは1始まり。
        /// </summary>
        [Serializable]
        public class SYSEXDataTable : TypedTableBase<SYSEXRow>
        {
            /// <summary>
            /// All three columns start as DBNull and none is unique, so two rows may share an ORDER
            /// or a TRACK_NUMBER.
            /// </summary>
            public SYSEXDataTable()
            {
                TableName = "SYSEX";
                Columns.Add("ORDER", typeof(int));
                Columns.Add("TRACK_NUMBER", typeof(int));
                Columns.Add("CMD_STR", typeof(string));
            }

            protected SYSEXDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SYSEXRow(builder); }

            /// <summary>
            /// Returns a detached row with all three columns DBNull until they are set.
            /// </summary>
            public SYSEXRow NewSYSEXRow() { return (SYSEXRow)NewRow(); }
            public void AddSYSEXRow(SYSEXRow row) { Rows.Add(row); }
            public void RemoveSYSEXRow(SYSEXRow row) { Rows.Remove(row); }
        }

        public class SYSEXRow : DataRow
        {
            internal SYSEXRow(DataRowBuilder builder) : base(builder) { }

            public int ORDER { get { return (int)this["ORDER"]; } set { this["ORDER"] = value; } }
            public int TRACK_NUMBER { get { return (int)this["TRACK_NUMBER"]; } set { this["TRACK_NUMBER"] = value; } }
            public string CMD_STR { get { return (string)this["CMD_STR"]; } set { this["CMD_STR"] = value; } }
        }
    }
}
