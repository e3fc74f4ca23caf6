/*
 * Keeps static reuse pools for four kinds of drawing element. Each get method takes the last
 * pooled instance and repositions it, or builds a new one when that pool is empty. The Return
 * overloads add finished elements back for later reuse. The pools are shared by every caller in
 * the process, and they grow by whatever is returned.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using static Scorerol.dataStore.MusicDb;
using System.Windows;

namespace Scorerol.ui.role.helper.lightUI{
	public class LightUIMaker {

        /// <summary>
        /// A pool per element type, used last-in first-out.
        /// </summary>
        static List<LLine> lineList = new List<LLine>();
        static List<LRectangle> rectList = new List<LRectangle>();
        static List<NoteRectangle> noteList = new List<NoteRectangle>();
        static List<Label> labelList = new List<Label>();

		public static LLine getLine(double x1, double y1, double x2, double y2, Brush brush, double thickness) {
            LLine line = null;
            // Taking from the end avoids shifting the list on removal.
            if (lineList.Count > 0) {
                line = lineList[lineList.Count - 1];
                line.MoveTo(x1, y1, x2, y2, brush, thickness);
                lineList.RemoveAt(lineList.Count - 1);
            }
            if (line == null) {
                line = new LLine(x1, y1, x2, y2, brush, thickness);
            }
            return line;
		}

        public static Label getLabel(string content, double fontSize, double x, double y) {
            Label label = null;
            if (labelList.Count > 0) {
                label = labelList[labelList.Count - 1];
                label.Content = content;
                label.FontSize = fontSize;
                // A reused label gets a new translation that replaces its old transform, so
                // positions do not build up across reuses.
                Matrix m = new Matrix();
                m.Translate(x, y);
                label.RenderTransform = new MatrixTransform(m);
                labelList.RemoveAt(labelList.Count - 1);
            }
            if (label == null) {
                label = new Label();
                label.Content = content;
                label.FontSize = fontSize;
                // Cast requires the new label's default RenderTransform to be a MatrixTransform.
                // Translating that matrix places the label at (x, y).
                Matrix m = ((MatrixTransform)label.RenderTransform).Matrix;
                m.Translate(x, y);
                label.RenderTransform = new MatrixTransform(m);
            }
            return label;
        }

        public static LRectangle getRect(double startX, double startY, double width, double height, double opacity, Brush brush) {
            LRectangle rect = null;
            if (rectList.Count > 0) {
                rect = rectList[rectList.Count - 1];
                rect.MoveTo(startX, startY, width, height, opacity, brush);
                rectList.RemoveAt(rectList.Count - 1);
            }
            if (rect == null) {
                rect = new LRectangle(startX, startY, width, height, opacity, brush);
            }
            return rect;
        }

        public static NoteRectangle getNoteRect(double startX, double centerY, double width, double height, bool isActiveCh, NOTERow note) {
            NoteRectangle rect = null;
            if (noteList.Count > 0) {
                rect = noteList[noteList.Count - 1];
                rect.MoveTo(startX, centerY, width, height, isActiveCh, note);
                noteList.RemoveAt(noteList.Count - 1);
            }
            if (rect == null) {
                rect = new NoteRectangle(startX, centerY, width, height, isActiveCh, note);
            }
            return rect;
        }

		/// <summary>
		/// Callers must stop using the items they return and return each one only once, because a
		/// pooled element is handed out again as it is.
		/// </summary>
		public static void Return(List<LLine> items) {
            lineList.AddRange(items);
		}

        public static void Return(List<Label> items) {
            labelList.AddRange(items);
        }

        public static void Return(List<LRectangle> items) {
            rectList.AddRange(items);
        }

        public static void Return(List<NoteRectangle> items) {
            noteList.AddRange(items);
        }
	}
}
