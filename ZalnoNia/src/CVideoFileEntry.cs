/*
 * Holds one video catalog record as a change-notifying object for a WPF view and supplies the
 * comparers used to sort lists of such records. Every property setter stores its backing field and
 * then raises PropertyChanged with that property's name. Refresh re-raises a batch of names
 * without changing anything. The two CopyFrom overloads pull values from a service-side entry or
 * from another instance, assigning a field only when it differs so that unchanged fields stay
 * quiet. GetSorter turns a column name and a sort direction into a new instance of one of the
 * nested IComparer classes, each of which compares one field of two entries. Each descending
 * comparer swaps its two arguments rather than negating a result, so where empty or null text goes
 * also flips with the direction.
 */
using System;
using System.ComponentModel;

namespace ZalnoNia
{
    using System.Runtime.Serialization;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ZalnoNia.RemoteCatalogService;

    /// <summary>
    /// Represents video entry in the db.
    /// </summary>
    [DataContractAttribute]
    public class CVideoFileEntry : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the public properties further down. The nested sorters read these
        /// fields on both entries directly, which they can do only because they are nested in this
        /// class, so renaming a field means updating its sorter pair as well.
        /// </summary>
        long m_ID;
        long m_VideoID;
        string m_FilePath;
        string m_ServerPath;
        double m_LengthSeconds;
        string m_Title;
        string m_Description;
        /// <summary>
        /// Stays at DateTime.MinValue until it is set, so an entry that was never given an index
        /// time sorts first under IndexTime_Sorter and last under its descending variant.
        /// </summary>
        System.DateTime m_IndexTime;
        int m_Rating;
        int m_Genre;
        string m_Link;
        string m_SHA256;
        /// <summary>
        /// Kept as a string, so CopyFrom compares it by text and not by reference.
        /// </summary>
        string m_Encrypted;
        /// <summary>
        /// Holds whatever array reference is assigned through IV, and the setter does not copy the
        /// contents. After CopyFrom from another CVideoFileEntry, both entries refer to the same
        /// array.
        /// </summary>
        byte[] m_IV;
        long m_FileSize;
        int m_ThumbIndex;
        /// <summary>
        /// Ten general text slots. GetSorter reaches them either by their own names or through a
        /// list of display names, where position 0 stands for ExtendedProperty1 and position 9 for
        /// ExtendedProperty10.
        /// </summary>
        string m_ExtendedProperty1;
        string m_ExtendedProperty2;
        string m_ExtendedProperty3;
        string m_ExtendedProperty4;
        string m_ExtendedProperty5;
        string m_ExtendedProperty6;
        string m_ExtendedProperty7;
        string m_ExtendedProperty8;
        string m_ExtendedProperty9;
        string m_ExtendedProperty10;

        /// <summary>
        /// Orders entries by ascending m_ID. Both arguments must be CVideoFileEntry instances:
        /// another type makes the cast throw, and null makes the field read throw.
        /// </summary>
        public class ID_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                // long.CompareTo returns a negative, zero or positive value. For IDs 7 and 12 it
                // returns a negative value, so ID 7 sorts first.
                return lhs.m_ID.CompareTo(rhs.m_ID);
            }
        }

        /// <summary>
        /// Uses the same key as ID_Sorter but swaps the arguments on entry instead of negating the
        /// result. With IDs 7 and 12 it computes 12.CompareTo(7), which is positive, so ID 12 comes
        /// first.
        /// </summary>
        public class ID_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_ID.CompareTo(rhs.m_ID);
            }
        }

        /// <summary>
        /// Orders by file path and sends entries whose path is null or empty to the end of the
        /// list.
        /// </summary>
        public class FilePath_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;

                // The left side is tested first, so when both paths are empty the result is 1.
                if (string.IsNullOrEmpty(lhs.m_FilePath))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_FilePath))
                    return -1;

                // Both paths are non-empty at this point. The sign of the
                // SafeNativeMethods.StrCmpLogicalW result is returned unchanged and decides the
                // order.
                return SafeNativeMethods.StrCmpLogicalW(lhs.m_FilePath, rhs.m_FilePath);
            }
        }

        /// <summary>
        /// Descending form of FilePath_Sorter. Because obj2 becomes lhs, an empty path in obj2
        /// returns 1 and places obj2 ahead of obj1, so empty paths lead in descending order instead
        /// of trailing.
        /// </summary>
        public class FilePath_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;

                if (string.IsNullOrEmpty(lhs.m_FilePath))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_FilePath))
                    return -1;
                return SafeNativeMethods.StrCmpLogicalW(lhs.m_FilePath, rhs.m_FilePath);
            }
        }

        /// <summary>
        /// Orders by length in seconds using double.CompareTo, which treats NaN as smaller than any
        /// number. A NaN length therefore sorts first when ascending and last when descending.
        /// </summary>
        public class LengthSeconds_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                // For example, 95.5 against 120.0 gives a negative result, so the shorter clip
                // comes first.
                return lhs.m_LengthSeconds.CompareTo(rhs.m_LengthSeconds);
            }
        }

        /// <summary>
        /// Longest first, obtained by swapping obj1 and obj2 before the same double comparison.
        /// </summary>
        public class LengthSeconds_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_LengthSeconds.CompareTo(rhs.m_LengthSeconds);
            }
        }

        /// <summary>
        /// Orders by title with null or empty titles last. The remaining titles are compared with
        /// string.CompareTo, which uses the current culture rather than ordinal character values.
        /// </summary>
        public class Title_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;

                if (string.IsNullOrEmpty(lhs.m_Title))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Title))
                    return -1;
                // Both titles are non-empty here, so CompareTo cannot be called on a null lhs.
                return lhs.m_Title.CompareTo(rhs.m_Title);
            }
        }

        /// <summary>
        /// Descending title order. With obj1 and obj2 swapped, empty titles move to the front
        /// rather than the back.
        /// </summary>
        public class Title_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (string.IsNullOrEmpty(lhs.m_Title))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Title))
                    return -1;
                return lhs.m_Title.CompareTo(rhs.m_Title);
            }
        }

        /// <summary>
        /// Orders by description, with the same empty-last rule and culture-sensitive CompareTo as
        /// Title_Sorter.
        /// </summary>
        public class Description_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (string.IsNullOrEmpty(lhs.m_Description))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Description))
                    return -1;
                return lhs.m_Description.CompareTo(rhs.m_Description);
            }
        }

        /// <summary>
        /// Reverse of Description_Sorter, which puts empty descriptions first.
        /// </summary>
        public class Description_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (string.IsNullOrEmpty(lhs.m_Description))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Description))
                    return -1;
                return lhs.m_Description.CompareTo(rhs.m_Description);
            }
        }

        /// <summary>
        /// Orders by index time. DateTime.CompareTo compares tick counts only and ignores
        /// DateTimeKind, so a local value and a UTC value with equal ticks compare as equal.
        /// </summary>
        public class IndexTime_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                return lhs.m_IndexTime.CompareTo(rhs.m_IndexTime);
            }
        }

        /// <summary>
        /// Newest index time first, obtained by swapping the arguments.
        /// </summary>
        public class IndexTime_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_IndexTime.CompareTo(rhs.m_IndexTime);
            }
        }

        /// <summary>
        /// Orders by the integer rating. With ratings 3 and 5, 3.CompareTo(5) is negative, so the
        /// entry rated 3 sorts first.
        /// </summary>
        public class Rating_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                return lhs.m_Rating.CompareTo(rhs.m_Rating);
            }
        }

        /// <summary>
        /// Swaps the arguments, so ratings 3 and 5 give 5.CompareTo(3), which is positive, and the
        /// entry rated 5 comes first.
        /// </summary>
        public class Rating_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_Rating.CompareTo(rhs.m_Rating);
            }
        }

        /// <summary>
        /// Orders by the integer genre value, numerically and not by any genre name.
        /// </summary>
        public class Genre_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                return lhs.m_Genre.CompareTo(rhs.m_Genre);
            }
        }

        /// <summary>
        /// Numeric genre order reversed by argument swap.
        /// </summary>
        public class Genre_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_Genre.CompareTo(rhs.m_Genre);
            }
        }

        /// <summary>
        /// Orders by link text with null or empty links last, using culture-sensitive
        /// string.CompareTo.
        /// </summary>
        public class Link_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (string.IsNullOrEmpty(lhs.m_Link))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Link))
                    return -1;
                return lhs.m_Link.CompareTo(rhs.m_Link);
            }
        }
        /// <summary>
        /// Link order reversed, so empty links come first.
        /// </summary>
        public class Link_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (string.IsNullOrEmpty(lhs.m_Link))
                    return 1;
                if (string.IsNullOrEmpty(rhs.m_Link))
                    return -1;
                return lhs.m_Link.CompareTo(rhs.m_Link);
            }
        }

        /// <summary>
        /// Orders by file size as a long, so sizes beyond the int range still compare correctly.
        /// For example, 2048 against 1048576 is negative, so the smaller file comes first.
        /// </summary>
        public class FileSize_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                return lhs.m_FileSize.CompareTo(rhs.m_FileSize);
            }
        }

        /// <summary>
        /// Largest file first, obtained by swapping the arguments.
        /// </summary>
        public class FileSize_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_FileSize.CompareTo(rhs.m_FileSize);
            }
        }

        /// <summary>
        /// Orders by ExtendedProperty1 through SafeNativeMethods.StrCmpLogicalW. Unlike the path
        /// and title sorters, this one tests only for null, so an empty string is compared like any
        /// other value instead of being moved to the end.
        /// </summary>
        public class ExtendedProperty1_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                // The null test reads the field while the comparison reads the property. Both give
                // the same value because the getter only returns the field.
                if (lhs.m_ExtendedProperty1 == null)
                    return 1;
                if (rhs.m_ExtendedProperty1 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty1, rhs.ExtendedProperty1);
            }
        }
        /// <summary>
        /// Reverse of ExtendedProperty1_Sorter, so null values lead instead of trailing.
        /// </summary>
        public class ExtendedProperty1_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty1 == null)
                    return 1;
                if (rhs.m_ExtendedProperty1 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty1, rhs.ExtendedProperty1);
            }
        }
        /// <summary>
        /// ExtendedProperty2 ordering, with the same null-last rule and StrCmpLogicalW comparison
        /// as the first slot.
        /// </summary>
        public class ExtendedProperty2_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty2 == null)
                    return 1;
                if (rhs.m_ExtendedProperty2 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty2, rhs.ExtendedProperty2);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty2, so nulls come first.
        /// </summary>
        public class ExtendedProperty2_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty2 == null)
                    return 1;
                if (rhs.m_ExtendedProperty2 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty2, rhs.ExtendedProperty2);
            }
        }
        /// <summary>
        /// ExtendedProperty3 ordering, with null values last and empty strings compared normally.
        /// </summary>
        public class ExtendedProperty3_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty3 == null)
                    return 1;
                if (rhs.m_ExtendedProperty3 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty3, rhs.ExtendedProperty3);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty3, obtained by swapping the arguments.
        /// </summary>
        public class ExtendedProperty3_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty3 == null)
                    return 1;
                if (rhs.m_ExtendedProperty3 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty3, rhs.ExtendedProperty3);
            }
        }

        /// <summary>
        /// Descending ExtendedProperty4. It is declared before its ascending form, but GetSorter
        /// picks each of them by explicit name, so declaration order has no effect.
        /// </summary>
        public class ExtendedProperty4_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty4 == null)
                    return 1;
                if (rhs.m_ExtendedProperty4 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty4, rhs.ExtendedProperty4);
            }
        }
        /// <summary>
        /// Ascending ExtendedProperty4 with null values last.
        /// </summary>
        public class ExtendedProperty4_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty4 == null)
                    return 1;
                if (rhs.m_ExtendedProperty4 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty4, rhs.ExtendedProperty4);
            }
        }
        /// <summary>
        /// ExtendedProperty5 ordering with null values last.
        /// </summary>
        public class ExtendedProperty5_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty5 == null)
                    return 1;
                if (rhs.m_ExtendedProperty5 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty5, rhs.ExtendedProperty5);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty5, with null values first.
        /// </summary>
        public class ExtendedProperty5_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty5 == null)
                    return 1;
                if (rhs.m_ExtendedProperty5 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty5, rhs.ExtendedProperty5);
            }
        }
        /// <summary>
        /// ExtendedProperty6 ordering, with the same null handling as the other slots.
        /// </summary>
        public class ExtendedProperty6_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty6 == null)
                    return 1;
                if (rhs.m_ExtendedProperty6 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty6, rhs.ExtendedProperty6);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty6.
        /// </summary>
        public class ExtendedProperty6_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty6 == null)
                    return 1;
                if (rhs.m_ExtendedProperty6 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty6, rhs.ExtendedProperty6);
            }
        }
        /// <summary>
        /// ExtendedProperty7 ordering with null values last.
        /// </summary>
        public class ExtendedProperty7_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty7 == null)
                    return 1;
                if (rhs.m_ExtendedProperty7 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty7, rhs.ExtendedProperty7);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty7.
        /// </summary>
        public class ExtendedProperty7_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty7 == null)
                    return 1;
                if (rhs.m_ExtendedProperty7 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty7, rhs.ExtendedProperty7);
            }
        }
        /// <summary>
        /// ExtendedProperty8 ordering with null values last.
        /// </summary>
        public class ExtendedProperty8_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty8 == null)
                    return 1;
                if (rhs.m_ExtendedProperty8 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty8, rhs.ExtendedProperty8);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty8.
        /// </summary>
        public class ExtendedProperty8_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty8 == null)
                    return 1;
                if (rhs.m_ExtendedProperty8 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty8, rhs.ExtendedProperty8);
            }
        }
        /// <summary>
        /// ExtendedProperty9 ordering with null values last.
        /// </summary>
        public class ExtendedProperty9_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty9 == null)
                    return 1;
                if (rhs.m_ExtendedProperty9 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty9, rhs.ExtendedProperty9);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty9.
        /// </summary>
        public class ExtendedProperty9_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty9 == null)
                    return 1;
                if (rhs.m_ExtendedProperty9 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty9, rhs.ExtendedProperty9);
            }
        }
        /// <summary>
        /// ExtendedProperty10 ordering. This is the highest slot that GetSorter can reach by list
        /// position, at index 9.
        /// </summary>
        public class ExtendedProperty10_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                if (lhs.m_ExtendedProperty10 == null)
                    return 1;
                if (rhs.m_ExtendedProperty10 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty10, rhs.ExtendedProperty10);
            }
        }
        /// <summary>
        /// Descending ExtendedProperty10.
        /// </summary>
        public class ExtendedProperty10_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                if (lhs.m_ExtendedProperty10 == null)
                    return 1;
                if (rhs.m_ExtendedProperty10 == null)
                    return -1;

                return SafeNativeMethods.StrCmpLogicalW(lhs.ExtendedProperty10, rhs.ExtendedProperty10);
            }
        }
        /// <summary>
        /// Orders by the packed uint colour. uint.CompareTo compares the whole 32-bit value, so for
        /// an ARGB value such as the default white, the alpha byte in the top bits decides first,
        /// then red, green and blue.
        /// </summary>
        public class Color_Sorter : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj1;
                CVideoFileEntry rhs = (CVideoFileEntry)obj2;
                return lhs.m_Color.CompareTo(rhs.m_Color);
            }
        }

        /// <summary>
        /// Descending colour order.
        /// </summary>
        public class Color_Sorter_Descending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object obj1, object obj2)
            {
                CVideoFileEntry lhs = (CVideoFileEntry)obj2;
                CVideoFileEntry rhs = (CVideoFileEntry)obj1;
                return lhs.m_Color.CompareTo(rhs.m_Color);
            }
        }

        /// <summary>
        /// Maps a column name and a direction to a freshly created comparer. Any direction other
        /// than ListSortDirection.Ascending gives the descending variant. Names are matched with
        /// ==, which is ordinal and case-sensitive, so "title" matches nothing.
        /// </summary>
        public static System.Collections.IComparer GetSorter(string column, System.ComponentModel.ListSortDirection sort_direction, string [] extended_property_columns = null)
         {
             System.Collections.IComparer sorter = null;
             // The fixed names are tested before the extended list. A display name in that list
             // that equals one of them, such as "Title", therefore selects the built-in sorter and
             // never the extended slot.
             if (column == "ID") {
                  if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                      sorter = new ID_Sorter();
                  else
                     sorter = new ID_Sorter_Descending();
             }
             else if(column == "Path" || column == "FilePath") {
                 // Both "Path" and "FilePath" reach this branch.
                 if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                    sorter = new FilePath_Sorter();
                else
                    sorter = new FilePath_Sorter_Descending();
             }
             else if(column == "Size" || column == "FileSize") {
                    // Accepts "Size" as well as the property name "FileSize".
                    if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                        sorter = new FileSize_Sorter();
                    else
                        sorter = new FileSize_Sorter_Descending();
             }
             else if (column == "Length" || column == "LengthSeconds")
             {
                     // Accepts "Length" as well as "LengthSeconds".
                     if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                           sorter = new LengthSeconds_Sorter();
                     else
                         sorter = new LengthSeconds_Sorter_Descending();
             }
             else if(column == "Title") {
                 // Title sorting, with empty titles placed by direction as described on
                 // Title_Sorter.
                 if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                     sorter = new Title_Sorter();
                 else
                     sorter = new Title_Sorter_Descending();
             }
					else if(column == "Description")
					{
							// Description sorting, chosen by exact name only.
							if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
								sorter = new Description_Sorter();
							else
								sorter = new Description_Sorter_Descending();
					}
             else if (column == "IndexTime" || column == "Added")
             {
                        // "Added" is an alias for the index time.
                        if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                            sorter = new IndexTime_Sorter();
                         else
                            sorter = new IndexTime_Sorter_Descending();
             }
             else if(column == "Rating") {
                    // Rating sorting by the integer value.
                    if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                       sorter = new Rating_Sorter();
                     else
                        sorter = new Rating_Sorter_Descending();
             }
             else if(column == "Genre") {
                  // Genre sorting by the integer value.
                  if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                      sorter = new Genre_Sorter();
                  else
                     sorter = new Genre_Sorter_Descending();
             }
             else if(column == "Link") {
                   // Link sorting, with empty links placed by direction.
                   if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                      sorter = new Link_Sorter();
                   else
                      sorter = new Link_Sorter_Descending();
             }
             else if(column == "Thumbnail") {
                  // A "Thumbnail" column sorts by Color, not by ThumbIndex or by any image.
                  if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                       sorter = new Color_Sorter();
                   else
                       sorter = new Color_Sorter_Descending();
             }
             else if(column == "ExtendedProperty1") {
                         // The ten ExtendedPropertyN names are recognised directly here, whatever
                         // the display list contains.
                         if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                             sorter = new ExtendedProperty1_Sorter();
                         else
                             sorter = new ExtendedProperty1_Sorter_Descending();
             }
             else if(column == "ExtendedProperty2") {
                         if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                             sorter = new ExtendedProperty2_Sorter();
                         else
                             sorter = new ExtendedProperty2_Sorter_Descending();
             }
             else if(column == "ExtendedProperty3") {
                         if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                             sorter = new ExtendedProperty3_Sorter();
                         else
                             sorter = new ExtendedProperty3_Sorter_Descending();
             }
             else if(column  == "ExtendedProperty4") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                             sorter = new ExtendedProperty4_Sorter();
                          else
                              sorter = new ExtendedProperty4_Sorter_Descending();
             }
             else if(column == "ExtendedProperty5") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty5_Sorter();
                          else
                              sorter = new ExtendedProperty5_Sorter_Descending();
             }
             else if(column == "ExtendedProperty6") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty6_Sorter();
                          else
                              sorter = new ExtendedProperty6_Sorter_Descending();
             }
             else if(column == "ExtendedProperty7") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty7_Sorter();
                          else
                              sorter = new ExtendedProperty7_Sorter_Descending();
             }
             else if(column == "ExtendedProperty8") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty8_Sorter();
                          else
                              sorter = new ExtendedProperty8_Sorter_Descending();
             }
             else if(column == "ExtendedProperty9") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty9_Sorter();
                          else
                              sorter = new ExtendedProperty9_Sorter_Descending();
             }
             else if(column == "ExtendedProperty10") {
                          if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                              sorter = new ExtendedProperty10_Sorter();
                         else
                              sorter = new ExtendedProperty10_Sorter_Descending();
             }
             else {
                   // When the caller passes no list, the display names come from
                   // MainWindow.GetVideoExtendedPropertyColumns. Passing a list skips that call.
                   string [] prop_names = extended_property_columns?? MainWindow.GetVideoExtendedPropertyColumns();
                   // The loop neither breaks on a match nor stops at ten. A name listed twice gets
                   // the sorter for its later position, and a name at position 10 or beyond
                   // matches but selects nothing.
                   for(int loop=0;loop < prop_names.Length; loop++)
                   {
                       // For example, with the list {"Studio", "Year"} and column "Year", the
                       // match is at loop 1, so ExtendedProperty2_Sorter or its descending form is
                       // chosen.
                       if(column == prop_names[loop])
                       {
                           // Position 0 in the display list stands for ExtendedProperty1. Each
                           // later index maps to the slot numbered one higher.
                           if(loop == 0) {
                                if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                    sorter = new ExtendedProperty1_Sorter();
                                else
                                    sorter = new ExtendedProperty1_Sorter_Descending();
                           }
                            else if(loop == 1) {
                              // Position 1 maps to ExtendedProperty2.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty2_Sorter();
                              else
                                  sorter = new ExtendedProperty2_Sorter_Descending();
                            }
                            else if(loop == 2) {
                              // Position 2 maps to ExtendedProperty3.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty3_Sorter();
                              else
                                  sorter = new ExtendedProperty3_Sorter_Descending();
                            }
                            else if(loop == 3) {
                              // Position 3 maps to ExtendedProperty4.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty4_Sorter();
                              else
                                  sorter = new ExtendedProperty4_Sorter_Descending();
                            }
                            else if(loop == 4) {
                              // Position 4 maps to ExtendedProperty5.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty5_Sorter();
                              else
                                  sorter = new ExtendedProperty5_Sorter_Descending();
                            }
                            else if(loop == 5) {
                              // Position 5 maps to ExtendedProperty6.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty6_Sorter();
                              else
                                  sorter = new ExtendedProperty6_Sorter_Descending();
                            }
                            else if(loop == 6) {
                              // Position 6 maps to ExtendedProperty7.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty7_Sorter();
                              else
                                  sorter = new ExtendedProperty7_Sorter_Descending();
                            }
                            else if(loop == 7) {
                              // Position 7 maps to ExtendedProperty8.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty8_Sorter();
                              else
                                  sorter = new ExtendedProperty8_Sorter_Descending();
                            }
                            else if(loop == 8) {
                              // Position 8 maps to ExtendedProperty9.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty9_Sorter();
                              else
                                  sorter = new ExtendedProperty9_Sorter_Descending();
                            }
                            else if(loop == 9) {
                              // Position 9 is the last index that maps to a sorter.
                              if(sort_direction == System.ComponentModel.ListSortDirection.Ascending)
                                  sorter = new ExtendedProperty10_Sorter();
                              else
                                 sorter = new ExtendedProperty10_Sorter_Descending();
                            }
                       }
                   }
             }

             // An unmatched name writes one line to the console, and the caller receives null
             // rather than an exception.
             if(sorter == null)
                 System.Console.WriteLine("Failed to find sorter for " + column);

             return sorter;
         }

        /// <summary>
        /// Only VideoID, ID, FilePath and ServerPath carry DataMember. Because the class is marked
        /// DataContract, a data contract serializer writes just these four and skips every other
        /// property.
        /// </summary>
        [DataMember]
        public long VideoID
        {
            get
            {
                return m_VideoID;
            }
            // The setter raises PropertyChanged even when the new value equals the old one. The
            // CopyFrom overloads compare first so that they do not trigger this.
            set
            {
                m_VideoID = value;
                OnPropertyChanged("VideoID");
            }

        }

        /// <summary>
        /// RefreshID raises this name on its own, without assigning anything.
        /// </summary>
        [DataMember]
        public long ID
        {
            get
            {
                return m_ID;
            }
            // Assigning the same ID again still notifies listeners.
            set
            {
                m_ID = value;
                OnPropertyChanged("ID");
            }
        }

        [DataMember]
        public string FilePath
        {
            get
            {
                return m_FilePath;
            }
            set
            {
                m_FilePath = value;
                OnPropertyChanged("FilePath");
            }

        }
        [DataMember]
        public string ServerPath
        {
            get
            {
                return m_ServerPath;
            }
            set
            {
                m_ServerPath = value;
                OnPropertyChanged("ServerPath");
            }
        }
        /// <summary>
        /// Has no DataMember attribute, so a data contract serializer leaves it out. The Length
        /// column and LengthSeconds_Sorter read its field.
        /// </summary>
        public double LengthSeconds
        {
            get
            {
                return m_LengthSeconds;
            }
            set
            {
                m_LengthSeconds = value;
                OnPropertyChanged("LengthSeconds");
            }
        }

        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Set through the property. The Added and IndexTime columns sort on its backing field.
        /// </summary>
        public System.DateTime IndexTime
        {
            get
            {
                return m_IndexTime;
            }
            set
            {
                m_IndexTime = value;
                OnPropertyChanged("IndexTime");
            }
        }

        public int Rating
        {
            get
            {
                return m_Rating;
            }
            set
            {
                m_Rating = value;
                OnPropertyChanged("Rating");
            }

        }

        public int Genre
        {
            get
            {
                return m_Genre;
            }
            set
            {
                m_Genre = value;
                OnPropertyChanged("Genre");
            }
        }

        public string Link
        {
            get
            {
                return m_Link;
            }
            set
            {
                m_Link = value;
                OnPropertyChanged("Link");
            }
        }

        /// <summary>
        /// Stored as text, so CopyFrom compares it by value before assigning.
        /// </summary>
        public string SHA256
        {
            get
            {
                return m_SHA256;
            }
            set
            {
                m_SHA256 = value;
                OnPropertyChanged("SHA256");
            }
        }

        public string Encrypted
        {
            get
            {
                return m_Encrypted;
            }
            set
            {
                m_Encrypted = value;
                OnPropertyChanged("Encrypted");
            }
        }
        /// <summary>
        /// The setter stores the given array reference as is and always notifies, whatever the
        /// contents.
        /// </summary>
        public byte[] IV
        {
            get
            {
                return m_IV;
            }
            set
            {
                m_IV = value;
                OnPropertyChanged("IV");
            }
        }

        public long FileSize
        {
            get
            {
                return m_FileSize;
            }
            set
            {
                m_FileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        public int ThumbIndex
        {
            get
            {
                return m_ThumbIndex;
            }
            set
            {
                m_ThumbIndex = value;
                OnPropertyChanged("ThumbIndex");
            }
        }

        /// <summary>
        /// Starts fully opaque at 1.0. It is copied only by the CopyFrom overload that takes
        /// another CVideoFileEntry.
        /// </summary>
        float m_Opacity = 1.0f;
        public float Opacity
        {
            get
            {
                return m_Opacity;
            }
            set
            {
                m_Opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        /// <summary>
        /// The extended slots follow the same assign-then-notify pattern. GetSorter orders them
        /// with StrCmpLogicalW, with null values last in ascending order.
        /// </summary>
        public string ExtendedProperty1
        {
            get
            {
                return m_ExtendedProperty1;
            }
            set
            {
                m_ExtendedProperty1 = value;
                OnPropertyChanged("ExtendedProperty1");
            }
        }
        public string ExtendedProperty2
        {
            get
            {
                return m_ExtendedProperty2;
            }
            set
            {
                m_ExtendedProperty2 = value;
                OnPropertyChanged("ExtendedProperty2");
            }
        }
        public string ExtendedProperty3
        {
            get
            {
                return m_ExtendedProperty3;
            }
            set
            {
                m_ExtendedProperty3 = value;
                OnPropertyChanged("ExtendedProperty3");
            }
        }
        public string ExtendedProperty4
        {
            get
            {
                return m_ExtendedProperty4;
            }
            set
            {
                m_ExtendedProperty4 = value;
                OnPropertyChanged("ExtendedProperty4");
            }
        }
        public string ExtendedProperty5
        {
            get
            {
                return m_ExtendedProperty5;
            }
            set
            {
                m_ExtendedProperty5 = value;
                OnPropertyChanged("ExtendedProperty5");
            }
        }
        public string ExtendedProperty6
        {
            get
            {
                return m_ExtendedProperty6;
            }
            set
            {
                m_ExtendedProperty6 = value;
                OnPropertyChanged("ExtendedProperty6");
            }
        }
        public string ExtendedProperty7
        {
            get
            {
                return m_ExtendedProperty7;
            }
            set
            {
                m_ExtendedProperty7 = value;
                OnPropertyChanged("ExtendedProperty7");
            }
        }
        public string ExtendedProperty8
        {
            get
            {
                return m_ExtendedProperty8;
            }
            set
            {
                m_ExtendedProperty8 = value;
                OnPropertyChanged("ExtendedProperty8");
            }
        }
        public string ExtendedProperty9
        {
            get
            {
                return m_ExtendedProperty9;
            }
            set
            {
                m_ExtendedProperty9 = value;
                OnPropertyChanged("ExtendedProperty9");
            }
        }
        public string ExtendedProperty10
        {
            get
            {
                return m_ExtendedProperty10;
            }
            set
            {
                m_ExtendedProperty10 = value;
                OnPropertyChanged("ExtendedProperty10");
            }
        }
        /// <summary>
        /// Each read constructs a new BitmapImage from the pack URI of the application resource
        /// video_loading.jpg, so no instance is cached or shared. No code here raises a change
        /// notification for this name.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Result
        {
            get
            {
                return new BitmapImage(new Uri("pack://application:,,,/video_loading.jpg"));
            }
        }

        /// <summary>
        /// Raises a change notification for ID alone, so bindings to ID re-read it without its
        /// value changing.
        /// </summary>
        public void RefreshID()
        {
            OnPropertyChanged("ID");
        }

        /// <summary>
        /// Raises PropertyChanged for each listed name without changing any value, so bound views
        /// re-read those properties. Color and Result are not in the list.
        /// </summary>
        public
        void Refresh()
        {
            OnPropertyChanged("ID");
            OnPropertyChanged("VideoID");
            OnPropertyChanged("FilePath");
            OnPropertyChanged("ServerPath");
            OnPropertyChanged("LengthSeconds");
            OnPropertyChanged("Title");
            OnPropertyChanged("Description");
            OnPropertyChanged("IndexTime");
            OnPropertyChanged("Rating");
            OnPropertyChanged("Genre");
            OnPropertyChanged("Link");
            OnPropertyChanged("Image");
            OnPropertyChanged("SHA256");
            OnPropertyChanged("FileSize");
            OnPropertyChanged("ThumbIndex");
            OnPropertyChanged("Opacity");
            OnPropertyChanged("Encrypted");
            OnPropertyChanged("IV");
                OnPropertyChanged("ExtendedProperty1");
                OnPropertyChanged("ExtendedProperty2");
                OnPropertyChanged("ExtendedProperty3");
                OnPropertyChanged("ExtendedProperty4");
                OnPropertyChanged("ExtendedProperty5");
                OnPropertyChanged("ExtendedProperty6");
                OnPropertyChanged("ExtendedProperty7");
                OnPropertyChanged("ExtendedProperty8");
                OnPropertyChanged("ExtendedProperty9");
                OnPropertyChanged("ExtendedProperty10");
        }

        /// <summary>
        /// A packed colour value. The Thumbnail column sorts by it through Color_Sorter.
        /// </summary>
        public uint Color
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Defaults to opaque white. Color.White.ToArgb() is -1 as an int, and the cast, in the
        /// default unchecked context, reinterprets those bits as 0xFFFFFFFF.
        /// </summary>
        uint m_Color = (uint) System.Drawing.Color.White.ToArgb();
        /// <summary>
        /// Copies values from a service-side VideoFileEntry. It leaves VideoID, ThumbIndex, Opacity
        /// and all ten extended properties untouched. A null src throws at the first read of
        /// src.ID.
        /// </summary>
        public void CopyFrom(ZalnoNia.RemoteCatalogService.VideoFileEntry src)
        {
            // Each field is assigned only when it differs, so PropertyChanged fires only for
            // values that actually change. For strings, != compares text, not references.
            if (ID != src.ID)
            {
                ID = src.ID;
            }
            if (FilePath != src.FilePath)
            {
                FilePath = src.FilePath;
            }
            if (ServerPath != src.ServerPath)
            {
                ServerPath = src.ServerPath;
            }
            // NaN never equals itself, so a NaN length on both sides is reassigned and notified on
            // every call.
            if (LengthSeconds != src.LengthSeconds)
            {
                LengthSeconds = src.LengthSeconds;
            }
            if (Title != src.Title)
            {
                Title = src.Title;
            }
            if (Description != src.Description)
            {
                Description = src.Description;
            }
            if (IndexTime != src.IndexTime)
            {
                IndexTime = src.IndexTime;
            }
            if (Rating != src.Rating)
            {
                Rating = src.Rating;
            }
            if (Genre != src.Genre)
            {
                Genre = src.Genre;
            }
            if (Link != src.Link)
            {
                Link = src.Link;
            }
            if (SHA256 != src.SHA256)
            {
                SHA256 = src.SHA256;
            }
            if (FileSize != src.FileSize)
            {
                FileSize = src.FileSize;
            }
            if (Encrypted != src.Encrypted)
            {
                Encrypted = src.Encrypted;
            }
            if (Color != src.Color)
            {
                Color = src.Color;
            }
            // IV is assigned without a comparison, so its notification fires on every call.
            IV = src.IV;
        }

        /// <summary>
        /// Copies all stored values from another entry, including the ones the service overload
        /// skips, but not the PropertyChanged subscribers. Copying an entry onto itself changes
        /// nothing and still raises a notification for IV.
        /// </summary>
        public void CopyFrom(CVideoFileEntry src)
        {
            if (ID != src.ID)
            {
                ID = src.ID;
            }
            if (VideoID != src.VideoID)
            {
                VideoID = src.VideoID;
            }
            if (FilePath != src.FilePath)
            {
                FilePath = src.FilePath;
            }
            if (ServerPath != src.ServerPath)
            {
                ServerPath = src.ServerPath;
            }
            if (LengthSeconds != src.LengthSeconds)
            {
                LengthSeconds = src.LengthSeconds;
            }
            if (Title != src.Title)
            {
                Title = src.Title;
            }
            if (Description != src.Description)
            {
                Description = src.Description;
            }
            if (IndexTime != src.IndexTime)
            {
                IndexTime = src.IndexTime;
            }
            if (Rating != src.Rating)
            {
                Rating = src.Rating;
            }
            if (Genre != src.Genre)
            {
                Genre = src.Genre;
            }
            if (Link != src.Link)
            {
                Link = src.Link;
            }
            if (SHA256 != src.SHA256)
            {
                SHA256 = src.SHA256;
            }
            if (FileSize != src.FileSize)
            {
                FileSize = src.FileSize;
            }
            if (ThumbIndex != src.ThumbIndex)
            {
                ThumbIndex = src.ThumbIndex;
            }
            // Float comparison is exact, so even a tiny difference in opacity counts as a change
            // and notifies.
            if (Opacity != src.Opacity)
            {
                Opacity = src.Opacity;
            }
            if (Encrypted != src.Encrypted)
            {
                Encrypted = src.Encrypted;
            }
            if (Color != src.Color)
            {
                Color = src.Color;
            }
            // Shares src's IV array reference rather than copying its bytes, so later changes to
            // that array's contents show up in both entries.
            IV = src.IV;

            // The extended slots are copied after IV, each with the same compare-then-assign step,
            // so the change notifications arrive in this order.
            if (this.ExtendedProperty1 != src.ExtendedProperty1)
            {
                this.ExtendedProperty1 = src.ExtendedProperty1;
            }
            if (this.ExtendedProperty2 != src.ExtendedProperty2)
            {
                this.ExtendedProperty2 = src.ExtendedProperty2;
            }
            if (this.ExtendedProperty3 != src.ExtendedProperty3)
            {
                this.ExtendedProperty3 = src.ExtendedProperty3;
            }
            if (this.ExtendedProperty4 != src.ExtendedProperty4)
            {
                this.ExtendedProperty4 = src.ExtendedProperty4;
            }
            if (this.ExtendedProperty5 != src.ExtendedProperty5)
            {
                this.ExtendedProperty5 = src.ExtendedProperty5;
            }
            if (this.ExtendedProperty6 != src.ExtendedProperty6)
            {
                this.ExtendedProperty6 = src.ExtendedProperty6;
            }
            if (this.ExtendedProperty7 != src.ExtendedProperty7)
            {
                this.ExtendedProperty7 = src.ExtendedProperty7;
            }
            if (this.ExtendedProperty8 != src.ExtendedProperty8)
            {
                this.ExtendedProperty8 = src.ExtendedProperty8;
            }
            if (this.ExtendedProperty9 != src.ExtendedProperty9)
            {
                this.ExtendedProperty9 = src.ExtendedProperty9;
            }
            if (this.ExtendedProperty10 != src.ExtendedProperty10)
            {
                this.ExtendedProperty10 = src.ExtendedProperty10;
            }
        }

        /// <summary>
        /// Raised synchronously on whichever thread runs the setter, Refresh, RefreshID or
        /// CopyFrom.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a new PropertyChangedEventArgs for each call. The name passed must match a
        /// property name exactly for a binding on that property to react.
        /// </summary>
        void OnPropertyChanged(string info)
        {
            // copies the event to a temp variable to prevent race conditions
            PropertyChangedEventHandler handler = PropertyChanged;

            // With no subscribers nothing is raised, so setters are cheap on entries that are not
            // bound.
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }
    }
}
