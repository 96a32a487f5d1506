/*
 * Describes a grid column by the path to its value and its sizes for each device.
 */
using System;
using System.Collections.Generic;

namespace CoreMore.Layout
{
    public class Column
    {


        /// <summary>
        /// Sizes are appended to the list that is already initialized, so passing no sizes leaves
        /// it empty. ChildType keeps its enum default.
        /// </summary>
        public Column(string[] path, params ColumnSize[] sizes)
        {
            this.Sizes.AddRange(sizes);
            this.Path = path;

        }

        /// <summary>
        /// Путь до значения
        /// </summary>
        public string[] Path { set; get; }

        /// <summary>
        /// Тип значения
        /// </summary>
        public ChildType ChildType { set; get; }


        /// <summary>
        /// Размеры колонки
        /// </summary>
        public List<ColumnSize> Sizes { set; get; } = new List<ColumnSize>();


    }

    /// <summary>
    /// Размер колонки
    /// </summary>
    public class ColumnSize
    {
        /// <summary>
        /// Pairs a device type with an integer size; the size is stored without any range check.
        /// </summary>
        public ColumnSize(DeviceType type, int size)
        {
            this.Type = type;
            this.Size = size;
        }

        public DeviceType Type { set; get; }

        public int Size { set; get; }
    }




}
