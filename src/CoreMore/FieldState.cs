namespace CoreMore
{
    /// <summary>
    /// Состояние поля записи
    /// </summary>
    public class FieldState
    {
        /// <summary>
        /// A state made from a name alone is visible and not disabled. Name is returned by
        /// ToString.
        /// </summary>
        public FieldState(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Имя поля, вложенные через "_"
        /// </summary>
        public string Name { set; get; }

        public bool Disabled { set; get; }

        public bool Visible { set; get; } = true;

        /// <summary>
        /// Для каких источников запроса поле видимо
        /// </summary>
        public RequestSourceType[] ForSourceTypes { set; get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
