using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Data for a single annotation
    /// </summary>
    [System.Serializable]
    public class Annotation
    {
        /// <summary>
        /// Unique only within the collection that assigned it.
        /// </summary>
        public int ID { get; set; }
        public double Time { get; set; }
        public int CategoryID { get; set; }
        public ChartObject Trace { get; set; }
        public string Label { get; set; }
        public DateTime EditDateTime { get; set; }

        /// <summary>
        /// Default constructor needed for serialization
        /// </summary>
        public Annotation()
        {

        }

        public Annotation(int id, int categoryID, double time, string label)
        {
            this.ID = id;
            this.CategoryID = categoryID;
            this.Label = label;
            this.Time = time;
            this.Trace = null; // not related
            // Set to local time when constructed.
            this.EditDateTime = DateTime.Now;
        }

        public Annotation(int id, int categoryID, double time, string label, ChartObject related)
        {
            this.ID = id;
            this.CategoryID = categoryID;
            this.Label = label;
            this.Time = time;
            this.Trace = related; // related ChartObject
            this.EditDateTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Meta-data for an annotation. Contains visibility, label, and color of the category
    /// </summary>
    [System.Serializable]
    public class AnnotationCategory
    {
        public int ID { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// String is a hex color code with 2 bytes per channel (E.G. "#112233FF" = RGB = 11 22 33)
        /// </summary>
        public string Color { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Default constructor needed for serialization
        /// </summary>
        public AnnotationCategory()
        {

        }

        public AnnotationCategory(int id, string label, string color)
        {
            this.Label = label;
            this.ID = id;
            this.Color = color;
            this.IsVisible = true;
        }
    }

    /// <summary>
    /// A collection of annotations with categories. This class also contains the code for reading and writing
    /// annotation collections to files.
    /// </summary>
    [System.Serializable]
    public class AnnotationCollection
    {
        public List<Annotation> Annotations { get; private set; }
        public List<AnnotationCategory> Categories { get; private set; }

        private int CategoryIDCounter;
        private int AnnotationIDCounter;
        public int MaxAnnotationCount { get; set; }    // for serialization
        public int MaxCategoriesCount { get; set; }
        // Allocate enough space for the max size of all labels plus some buffer for future expansion
        private int annotationLabelLength = 256;    // length of label string per individual annotation
        private int categoryLabelLength = 128;      // length of label string per category
        private int categoryColorLength = 128;      // length of color string per category

        public AnnotationCollection()
        {
            Annotations = new List<Annotation>();
            Categories = new List<AnnotationCategory>();
            CategoryIDCounter = 0;
            AnnotationIDCounter = 0;
            // These slot counts fix the size of the written block; reading a file replaces both
            // with the file's values.
            MaxAnnotationCount = 200;
            MaxCategoriesCount = 15;
        }

        public void AddNoneCategory()
        {
            // Takes the next category ID, which is 0 only if no category was added before.
            AddCategory("None", "#1C54FF");
        }

        public int AddAnnotation(int categoryID, double time, string label)
        {
            Annotations.Add(new Annotation(AnnotationIDCounter /*id*/, categoryID, time, label));
            // Post-increment returns the ID just assigned and then advances, so the first call
            // returns 0 and the next 1; IDs are never reused, even after removal.
            return AnnotationIDCounter++;       // Return ID of new annotation
        }

        // Adds an annotation linked to a trace (i.e. A marker annotation)
        public int AddAnnotation(int categoryID, double time, string label, ChartObject chartObject)
        {
            Annotations.Add(new Annotation(AnnotationIDCounter /*id*/, categoryID, time, label, chartObject));
            return AnnotationIDCounter++;       // Return ID of new annotation
        }

        public void RemoveAnnotation(int annotationId)
        {
            // Only the first matching ID is removed, and an unknown ID does nothing. The break is
            // required because continuing a foreach over a modified List throws
            // InvalidOperationException.
            foreach (Annotation a in Annotations)
            {
                if (a.ID == annotationId)
                {
                    Annotations.Remove(a);
                    break;
                }
            }
        }

        public Annotation GetAnnotation(int id)
        {
            foreach (Annotation a in Annotations)
            {
                if (a.ID == id)
                    return a;
            }

            // Null when no annotation has this ID.
            return null;
        }

        public int AddCategory(string label, string color)
        {
            Categories.Add(new AnnotationCategory(CategoryIDCounter /*id*/, label, color));
            // Same scheme as annotation IDs: the ID just assigned is returned and is never handed
            // out again.
            return CategoryIDCounter++;     // Return ID of new category
        }

        public void RemoveCategory(int categoryID)
        {
            foreach (AnnotationCategory c in Categories)
            {
                if (c.ID == categoryID)
                {
                    Categories.Remove(c);
                    break;
                }
            }
        }

        public AnnotationCategory GetCategory(int categoryID)
        {
            foreach (AnnotationCategory c in Categories)
            {
                if (c.ID == categoryID)
                    return c;
            }

            // Null when no category has this ID.
            return null;
        }

        /// <summary>
        /// Write a fixed size annotations block to the stream
        /// </summary>
        /// <param name="fs"></param>
        public void WriteAnnotationsToFile(System.IO.Stream fs)
        {
            // To save space, byte arrays are NOT used unless they are padding to a constant size
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);

            Annotation a;
            AnnotationCategory c;
            char[] b;
            char[] d;

            // Reserve space for the block size
            long startPos = fs.Position;
            long blockSize = 0;
            // An 8-byte placeholder, overwritten below once the block length is known; the stream
            // must support seeking.
            bw.Write(blockSize);

            // Write number of annotations
            MaxAnnotationCount = Math.Max(MaxAnnotationCount, Annotations.Count);
            bw.Write(MaxAnnotationCount);
            // The valid count comes first, then all MaxAnnotationCount slots are written, so the
            // reader must walk every slot to reach the categories.
            bw.Write(Annotations.Count); // keeps track of how many are "valid"

            for (int i = 0; i < MaxAnnotationCount; i++)
            {
                // If fewer annotations than "max", fill the rest of the space
                // with dummy annotations
                if (i < Annotations.Count)
                {
                    a = Annotations[i];
                }
                else
                {
                    // Padding slot: zero ID, time and category, with a label of all '\0' chars.
                    a = new Annotation(0, 0, 0, "");
                }

                // With ASCII-only labels each slot is 4 + 8 + 4 + 256 = 272 bytes; BinaryWriter
                // encodes chars as UTF-8, so other characters take more bytes.
                bw.Write(a.ID);
                bw.Write(a.Time);
                bw.Write(a.CategoryID);

                // Convert string into a char array to avoid being sandwiched
                // between small number types
                b = new char[annotationLabelLength];
                // Label must not be null, since ToCharArray would throw; the parameterless
                // constructor leaves it null.
                d = a.Label.ToCharArray();
                // BlockCopy counts bytes, so chars times 2. Labels over 256 chars are cut, and
                // shorter ones are padded with '\0', which the reader trims.
                Buffer.BlockCopy(d, 0, b, 0, Math.Min(d.Length, annotationLabelLength) * 2);
                bw.Write(b);
            }

            // Write total number categories
            bw.Write(MaxCategoriesCount);
            bw.Write(Categories.Count);

            for (int j = 0; j < MaxCategoriesCount; j++)
            {
                // Fill space 
                if (j < Categories.Count)
                {
                    c = Categories[j];
                }
                else
                {
                    // Padding category; its constructor sets IsVisible to true.
                    c = new AnnotationCategory(0, "", "");
                }

                bw.Write(c.ID);
                // With ASCII text each category slot is 4 + 1 + 128 + 128 = 261 bytes; with the
                // default 200 and 15 slots the whole block is 16 + 200*272 + 8 + 15*261 = 58339
                // bytes.
                bw.Write(c.IsVisible);
                b = new char[categoryLabelLength];
                d = c.Label.ToCharArray();
                Buffer.BlockCopy(d, 0, b, 0, Math.Min(d.Length, categoryLabelLength) * 2);
                bw.Write(b);

                b = new char[categoryColorLength];
                d = c.Color.ToCharArray();
                Buffer.BlockCopy(d, 0, b, 0, Math.Min(d.Length, categoryColorLength) * 2);
                bw.Write(b);
            }

            // Seek back and write the size of the block
            blockSize = fs.Position - startPos;
            fs.Seek(startPos, System.IO.SeekOrigin.Begin);
            bw.Write(blockSize);
            // Leaves the stream just past the block so callers can keep writing; the writer is not
            // disposed, so the stream stays open.
            fs.Seek(startPos + blockSize, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// Read Annotations block from the stream into a new list
        /// and return the list.
        /// </summary>
        /// <param name="fs"></param>
        public List<Annotation> ReadAnnotationsFromFile(System.IO.Stream fs)
        {
            List<Annotation> list = new List<Annotation>();
            // Reads from the stream's current position, in the layout WriteAnnotationsToFile
            // produces.
            System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
            list.Clear();
            // Categories are replaced by the file's contents, but the returned list does not
            // replace Annotations.
            Categories.Clear();
            int fileLength = (int)fs.Length;
            long readPos = 0, blockSize = 0;
            Annotation a;
            AnnotationCategory c;
            char[] b;
            int numAnnos;

            if (fileLength > 8)
            {
                blockSize = br.ReadInt64(); readPos += 8;  // advance 8 bytes after reading block size
            }
            else
            {
                // A stream of 8 bytes or less yields an empty list, with Categories already
                // cleared.
                return new List<Annotation>();    // return empty list, no annotations
            }

            // Slot counts come from the file, so later writes use the file's sizes.
            MaxAnnotationCount = br.ReadInt32();
            numAnnos = br.ReadInt32();

            // Every slot is read, padding included, to advance the stream to the category section.
            for (int n = 0; n < MaxAnnotationCount; n++)
            {
                a = new Annotation();
                a.ID = br.ReadInt32();
                a.Time = br.ReadDouble();
                a.CategoryID = br.ReadInt32();
                b = new char[annotationLabelLength];
                // ReadChars decodes UTF-8 by character count, matching the writer; TrimEnd drops
                // the padding along with any trailing '\0' in the label itself.
                b = br.ReadChars(annotationLabelLength);
                a.Label = (new string(b)).TrimEnd('\0');

                if (n < numAnnos)
                {
                    list.Add(a);
                }
            }

            MaxCategoriesCount = br.ReadInt32();
            // Holds the count of valid categories here.
            numAnnos = br.ReadInt32();

            for (int k = 0; k < MaxCategoriesCount; k++)
            {
                c = new AnnotationCategory();
                c.ID = br.ReadInt32();
                c.IsVisible = br.ReadBoolean();

                b = new char[categoryLabelLength];
                b = br.ReadChars(categoryLabelLength);
                c.Label = (new string(b)).TrimEnd('\0');

                b = new char[categoryColorLength];
                b = br.ReadChars(categoryColorLength);
                c.Color = (new string(b)).TrimEnd('\0');

                if (k < numAnnos)
                {
                    CategoryIDCounter = Math.Max(CategoryIDCounter, c.ID + 1);
                    Categories.Add(c);
                }
            }

            return list;
        }
    }
}
