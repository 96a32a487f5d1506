/*
 * Defines the example's Entity Framework Core model: a Note that owns a list of Items, each Item
 * pointing back through NoteId, and the context that exposes both as sets.
 */
using CoreMore.Attributes;
using CoreMore.Dates;
using CoreMore.Users;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace CoreMore.Example
{
    public class Note : IEntity, ICreateDateEntity, IDeleteDateEntity, ICreatedUserEntity, IConcurrencyEntity
    {
        public Guid Id { get; set; }
        public DateTimeOffset CreateDate { get; set; }
        public DateTimeOffset? DeleteDate { get; set; }
        public Guid CreatedUserId { get; set; }
        public uint xmin { get; set; }
        /// <summary>
        /// ConcurrencyStamp reads and writes xmin, so both names share one stored value.
        /// </summary>
        public uint ConcurrencyStamp { get => xmin; set => xmin = value; }

        public string Text { get; set; }
        public int? Number { get; set; }
        /// <summary>
        /// Initialized so that a new Note starts with non-null File and Template objects.
        /// </summary>
        public File File { get; set; } = new File();
        public TemplateOwned Template { get; set; } = new TemplateOwned();
        public List<Item> Items { get; set; }
    }

    [DefaultProperty("Text")]
    public class Item : IEntity, ICreateDateEntity
    {
        public Guid Id { get; set; }
        public DateTimeOffset CreateDate { get; set; }
        public string Text { get; set; }
        public Guid NoteId { get; set; }

        /// <summary>
        /// Left out of JSON so that serializing an Item does not follow back into its Note, which
        /// itself lists Items.
        /// </summary>
        [JsonIgnore]
        public Note Note { get; set; }
    }

    public class NotesContext : MoreDbContext<NotesContext>
    {
        public NotesContext(DbContextOptions<NotesContext> options) : base(options)
        {
        }

        public DbSet<Note> Notes { get; set; }
        public DbSet<Item> Items { get; set; }
    }
}
