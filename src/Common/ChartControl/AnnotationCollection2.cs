using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Stores annotations as a list of Annotations
    /// </summary>
    public class AnnotationCollection2   
    {
        #region Properties                

        /// <summary>
        /// Both lists keep insertion order, which is the slot order written to the stream. IDs are
        /// not list indexes.
        /// </summary>
        public List<Annotation> Annotations { get; private set; }
        public List<AnnotationCategory> Categories { get; private set; }
        /// <summary>
        /// These counts set how many fixed-size slots are written. Reading replaces them with the
        /// counts found in the stream.
        /// </summary>
        public int MaxAnnotationsCount { get; set; }
        public int MaxCategoriesCount { get; set; }
              

        // The maximum length of the string
        private int ennotationLabelLength = 256;

        // The maximum length of the string
        private int categoryLabelLength = 128;

        // The maximum length of the color string
        private int categoryColorLength = 128;

        #endregion

        #region Fields

        // Counters used to assign IDs
        private int CategoryIDCounter;
        /// <summary>
        /// Counters only grow, and removing an item never frees its ID. ReadAnnotationsFromFile
        /// moves the category counter past the loaded category IDs.
        /// </summary>
        private int AnnotationIDCounter;

        #endregion

        #region Constructors

        public AnnotationCollection2()
        {
            Annotations = new List<Annotation>();
            Categories = new List<AnnotationCategory>();

            CategoryIDCounter = 0;
            AnnotationIDCounter = 0;

            MaxAnnotationsCount = 200;
            MaxCategoriesCount = 15;
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Convenience mehtod for adding NoneCategory to newly created ChartViews.
        /// </summary>
        public void AddNoneCategory()
        {
            // Index == 0 is deafult category "NONE" with hardcoded ID of 0
            AddCategory("None", "Navy");
        }

        /// <summary>
        /// Add an annotation with no associated trace
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="time"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public int AddAnnotation(int categoryID, double time, string label)
        {                        
            // The first annotation gets ID 0. Neither the category ID nor MaxAnnotationsCount is
            // checked here.
            Annotations.Add(new Annotation(AnnotationIDCounter, categoryID, time, label));
            return AnnotationIDCounter++;            
        }

        /// <summary>
        /// Add annotation with an associated trace
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="time"></param>
        /// <param name="label"></param>
        /// <param name="chartObject"></param>
        /// <returns></returns>
        public int AddAnnotation(int categoryID, double time, string label, ChartObject chartObject)
        {            
            Annotations.Add(new Annotation(AnnotationIDCounter, categoryID, time, label, chartObject));
            return AnnotationIDCounter++;
        }

        /// <summary>
        /// Remove annotation from the collection.
        /// </summary>
        /// <param name="annotationId"></param>
        public void RemoveAnnotation(int annotationId)
        {
            // Removing inside the foreach does not throw, because the method returns before the
            // enumerator advances again. Only the first match is removed, and an unknown ID does
            // nothing.
            foreach(var thisAnnotation in Annotations)
            {
                if (thisAnnotation.ID == annotationId)
                {
                    Annotations.Remove(thisAnnotation);                    
                    return;
                }
            }
        }

        /// <summary>
        /// Get Annotation by ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Annotation GetAnnotation(int id)
        {
            // Linear search; returns null when no annotation has this ID.
            foreach (var item in Annotations)
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Add an annotation category.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public int AddCategory(string label, string color)
        {
            // On a fresh collection the first category gets ID 0. AddNoneCategory relies on this.
            AnnotationCategory newCategory = new AnnotationCategory(CategoryIDCounter, label, color);
            Categories.Add(newCategory);
            return CategoryIDCounter++;
        }

        public void RemoveCategory(int categoryID)
        {
            // Returns right after Remove so the foreach never advances over the changed list. An
            // unknown ID does nothing.
            foreach(var thisCategory in Categories)
            {
                if (thisCategory.ID == categoryID)
                {
                    Categories.Remove(thisCategory);                    
                    return;
                }
            }
        }

        /// <summary>
        /// Get Category by ID
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public AnnotationCategory GetCategory(int categoryID)
        {
            foreach (var item in Categories)
            {
                if (item.ID == categoryID)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Write annotations to provided file interface
        /// </summary>
        /// <param name="fs"></param>
        public void WriteAnnotationsToFile(Stream fs)
        {            
            // The writer is not disposed, so the stream stays open for the caller. The stream must
            // support Position and Seek.
            BinaryWriter Br = new BinaryWriter(fs);

            Annotation a;
            AnnotationCategory c;

            // Store the current position - this will be where we write the length of the group
            // to.
            long groupOffsetSize = 0;
            // The start of the group is remembered so the 8-byte size placeholder can be
            // overwritten once the length is known.
            groupOffsetSize = fs.Position;
            // Initialize it to something
            long size = 0;
            // Make room for the size - we'll write it at the end!
            Br.Write(size);

            // ANNOTATIONS ---
            MaxAnnotationsCount = Math.Max(MaxAnnotationsCount, Annotations.Count);
            Br.Write(MaxAnnotationsCount);
            // Count tells the reader how many leading slots are real; the remaining slots are
            // padding.
            Br.Write(Annotations.Count);

            // We will always write as many entries as can exist, even if not all of them
            // are actually used
            for (int i = 0; i < MaxAnnotationsCount; i++)
            {
                // Padding slots hold ID 0, time 0, category 0 and an empty label.
                if (i < Annotations.Count)
                    a = Annotations[i];
                else
                    a = new Annotation(0, 0, 0.0, "");

                // Write the a id.
                Br.Write(a.ID);

                // Write the time.
                Br.Write(a.Time);

                // Write a categoryID.
                Br.Write(a.CategoryID);

                // Write a fixed length label.                
                char[] buffer = new char[ennotationLabelLength];
                // Labels longer than 256 chars are cut off. Shorter ones are padded with '\0',
                // which the reader trims. BinaryWriter's default UTF-8 encoding writes ASCII as 1
                // byte, so an ASCII slot is 4+8+4+256 = 272 bytes. ReadChars counts characters, so
                // other characters, which take more bytes, still read back in step.
                var chars = a.Label.ToCharArray();
                // Characters in the labels are 2 bytes each
                Buffer.BlockCopy(chars, 0, buffer, 0, Math.Min(chars.Length, ennotationLabelLength) * 2);
                Br.Write(buffer);                

            }

            // CATEGORIES --- 
            Br.Write(MaxCategoriesCount);
            // An ASCII category slot is 4 + 1 (bool) + 128 + 128 = 261 bytes.
            Br.Write(Categories.Count);           
            for (int i = 0; i < MaxCategoriesCount; i++)
            {
                if (i < Categories.Count)
                    c = Categories[i];
                else
                    c = new AnnotationCategory(0, "", "");

                // category ID
                Br.Write(c.ID);

                // category visibility
                Br.Write(c.IsVisible);
                
                // category label        
                char[] buffer = new char[categoryLabelLength];
                var chars = c.Label.ToCharArray();
                // Characters in the labels are 2 bytes each
                Buffer.BlockCopy(chars, 0, buffer, 0, Math.Min(chars.Length, categoryLabelLength) * 2);
                Br.Write(buffer);

                // category color                
                buffer = new char[categoryColorLength];
                chars = c.Color.ToCharArray();
                // Characters in the labels are 2 bytes each
                Buffer.BlockCopy(chars, 0, buffer, 0, Math.Min(chars.Length, categoryColorLength) * 2);
                Br.Write(buffer);                

            }

            // Calculate Group Size and write it to the grop offset size
            size = fs.Position - groupOffsetSize;
            // Size counts the 8-byte field itself. With the default maximums and ASCII text it is
            // 16 + 200*272 + 8 + 15*261 = 58339.
            fs.Seek(groupOffsetSize, SeekOrigin.Begin);
            Br.Write(size);

            // Restore to the end
            fs.Seek(groupOffsetSize + size, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the annotations from provided stream file inteface.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public List<Annotation> ReadAnnotationsFromFile(Stream fs)
        {
            // Annotations is left untouched and the loaded ones are returned. Categories, however,
            // is replaced in place.
            List<Annotation> output = new List<Annotation>();

            BinaryReader Br = new BinaryReader(fs);

            // Clear the annotation collection
            output.Clear();
            // Cleared before the length check, so a stream of 8 bytes or less leaves no
            // categories.
            Categories.Clear();


            // Get group size
            int streamSize = (int)fs.Length;

            Annotation a;
            AnnotationCategory c;
            char[] buffer;
            int storedInTrace;

            int readCount = 0;

            // The stored group size is skipped. Parsing relies on the counts and fixed slot
            // lengths instead.
            if (streamSize > 8)
            {
                // The size is an 8 byte field not used here.
                Br.ReadInt64();
                readCount += sizeof(Int64);
                
            }
            else
                return new List<Annotation>(); // It's set to return back a new 'empty model' each call.

                // Annotations
                this.MaxAnnotationsCount = Br.ReadInt32();
                // Every slot up to the maximum is still read so that the category section stays
                // aligned. Only the first storedInTrace slots are kept. A truncated stream makes
                // ReadInt32 or ReadDouble throw EndOfStreamException.
                storedInTrace = Br.ReadInt32();

                // The max number of entries

                for (int i = 0; i < MaxAnnotationsCount; i++)
                {
                    a = new Annotation();

                    a.ID = Br.ReadInt32();

                    a.Time = Br.ReadDouble();

                    a.CategoryID = Br.ReadInt32();

                    buffer = new char[ennotationLabelLength];
                    buffer = Br.ReadChars(ennotationLabelLength);
                    // Removes the '\0' padding. A label that really ended in '\0' loses those
                    // characters as well.
                    a.Label = new string(buffer).TrimEnd('\0');

                    // Add the annotation...
                    if (i < storedInTrace)
                        output.Add(a);
                }

                // Categories
                MaxCategoriesCount = Br.ReadInt32();
                storedInTrace = Br.ReadInt32();

                // Slots after the first storedInTrace are read only to consume their bytes.
                for (int i = 0; i < MaxCategoriesCount; i++)
                {

                    c = new AnnotationCategory();
                    c.ID = Br.ReadInt32();

                    c.IsVisible = Br.ReadBoolean();

                    buffer = new char[categoryLabelLength];
                    buffer = Br.ReadChars(categoryLabelLength);
                    c.Label = new string(buffer).TrimEnd('\0');

                    buffer = new char[categoryColorLength];
                    buffer = Br.ReadChars(categoryColorLength);
                    c.Color = new string(buffer).TrimEnd('\0');

                    if (i < storedInTrace)
                    {
                        CategoryIDCounter = Math.Max(CategoryIDCounter, c.ID + 1);
                        Categories.Add(c);
                    }
                }

            return output;
        }


        #endregion
    }
}
