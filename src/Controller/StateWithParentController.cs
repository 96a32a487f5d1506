/*
 * Generic controller that adds a parent access check on top of StateController: each TEntity
 * belongs to a parent of type TParentType, found through the property named ParentPropertyIdName.
 * The constructor adds system filters that match the parent's interfaces, and
 * BaseQueryWithSystemFilterAsync applies them through the navigation named
 * ParentPropertyObjectName. CheckParentAccessAsync finds the parent id in the request JSON or on
 * the existing entity, loads that parent, and reports NotFound when access is refused. Both
 * property names are null unless a derived class sets them, and the reflection and JSON lookups
 * here need them set.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CoreMore
{
    /// <summary>
    /// Контроллер с состояниями с проверкой доступа к родителю
    /// </summary>
    [Authorize()]
    public class StateWithParentController<TDbContext, TEntity, TParentType> : StateController<TDbContext, TEntity>
        where TDbContext : MoreDbContext<TDbContext>
        where TEntity : class
        where TParentType : class, IEntity
    {
        /// <summary>
        /// Тип родителя
        /// </summary>
        public Type typeParentType { set; get; } = typeof(TParentType);

        /// <summary>
        /// Имя поля идентификатора родителя
        /// </summary>
        public virtual string ParentPropertyIdName { set; get; }

        /// <summary>
        /// Имя поля на объекте навигации для родителя
        /// </summary>
        public virtual string ParentPropertyObjectName { set; get; }

        /// <summary>
        /// Можно переопределить функцию проверки доступа к родителю
        /// </summary>
        public virtual Func<TParentType, bool> CustomCheckParentAccess { get; set; }

        public StateWithParentController(TDbContext context) : base(context)
        {


            //Добавление фильтров 
            var interfaces = typeParentType.GetInterfaces();

            // Collects every type in the IBaseFilter assembly that implements IBaseFilter; the
            // list is built once per controller instance.
            var basefilters = typeof(IBaseFilter).Assembly.GetTypes().Where(c => c.GetInterfaces().Contains(typeof(IBaseFilter))).ToList();

            foreach (var interf in interfaces)
            {
                // For each interface of the parent type, takes the first filter whose generic base
                // class is closed over exactly that interface, so each interface adds at most one
                // filter.
                var basef = basefilters.Where(c => c.BaseType.IsGenericType && c.BaseType.GenericTypeArguments[0] == interf).FirstOrDefault();

                if (basef != null)
                {
                    // Activator.CreateInstance needs the filter type to have a public
                    // parameterless constructor.
                    var bf = (IBaseFilter)Activator.CreateInstance(basef);
                    // The filter targets the parent type rather than TEntity, so it restricts rows
                    // by their parent.
                    bf.EntityType = typeParentType;
                    this.SystemFilters.Add(bf);
                }
            }
        }

        /// <summary>
        /// Переопределение функции получения запроса с системными фильтрами
        /// </summary>
        protected override (IQueryable<TEntity> query, string error, ResultCode code) BaseQueryWithSystemFilterAsync(IQueryable<TEntity> query, JArray filter)
        {
            // Passes the parent type and its navigation name so the system filters are evaluated
            // on each row's parent.
            return SetSystemFilters(query, typeParentType, ParentPropertyObjectName);
        }

        /// <summary>
        /// Получить из фильтра id родителя
        /// </summary>
        protected (object parentId, ResultCode resultCode, string error) ParseParentId(JObject jObj)
        {

            // A missing key or a value that is not a Guid returns a null id with InternalError.
            // For example, a value of 123 fails Guid.TryParse.
            if (!jObj.TryGetValue(ParentPropertyIdName, out var parentIdToken))
                return (null, ResultCode.InternalError, "not found " + ParentPropertyIdName);

            //Проверяем на UUID
            if (!Guid.TryParse(parentIdToken.ToString(), out var parentId))
                return (null, ResultCode.InternalError, ParentPropertyIdName + " not is Guid");

            // On success the id is returned as a boxed Guid.
            return (parentId, ResultCode.Success, string.Empty);
        }

        /// <summary>
        /// Returns the entity unchanged, so no pre-insert step runs at this level.
        /// </summary>
        protected override async Task<TEntity> PreInsertAsync(TEntity obj, JObject jObj)
        {
            return obj;
        }

        /// <summary>
        /// The id parsed from jObj is null when it is missing or invalid. If both that id and the
        /// entity are absent, the result is NotFound. If both are present, they must match. The
        /// parent is then looked up, and the access rules run in order: missing or soft-deleted
        /// parent, then the custom rule, then the creator check.
        /// </summary>
        protected override async Task<(ResultCode code, string error)> CheckParentAccessAsync(JObject jObj, TEntity entity)
        {
            //id родителя
            (var parentId, var resultCode, var error) = ParseParentId(jObj);

            //Ошибка
            if (parentId == null && entity == null)
                return (ResultCode.NotFound, $"{ParentPropertyIdName} value not found");

            // The entity's own parent id is read by reflection. It is compared with the request id
            // by string form, and it takes priority over the request id when the parent is looked
            // up.
            object entityParentId = null;
            if (entity != null)
                entityParentId = typeEntity.GetProperty(ParentPropertyIdName).GetValue(entity);

            //Если пришла сущность, но этот id не равен Id родителю которого пришло значение то доступ запрещён
            if (parentId != null && entity != null && parentId.ToString() != entityParentId.ToString())
                return Denied(parentId);

            //Родительская сущность
            var parent = await _context.FindAsync<TParentType>(entityParentId ?? parentId);

            // A parent whose type has a DeleteDate and whose DeleteDate is set is treated the same
            // as a missing parent.
            if (parent == null || (typeof(Dates.IDeleteDateEntity).IsAssignableFrom(typeParentType) && ((Dates.IDeleteDateEntity)parent).DeleteDate != null))
                return Denied(parentId);


            //Произвольное правило доступа
            if (CustomCheckParentAccess != null)
            {
                // When a custom rule is set, it fully replaces the creator check below.
                if (CustomCheckParentAccess(parent))
                    return (ResultCode.Success, string.Empty);
                else
                    return Denied(parentId);
            }

            // Parents that record their creator are accessible only when CreatedUserId equals
            // CurrentUserId. Other parent types pass once they are found.
            bool parentHasCreatedUser = typeof(Users.ICreatedUserEntity).IsAssignableFrom(typeParentType);


            //Только свои родители
            if (parentHasCreatedUser && (Guid)typeParentType.GetProperty("CreatedUserId").GetValue(parent) != CurrentUserId)
                return Denied(parentId);

            return (ResultCode.Success, string.Empty);
        }

        /// <summary>
        /// Refusals use NotFound, so a caller cannot tell a parent that doesn't exist from one it
        /// may not access.
        /// </summary>
        private (ResultCode resultCode, string error) Denied(object parentId)
        {
            return (ResultCode.NotFound, $"{ParentPropertyIdName}={parentId} not found or denied access");
        }

    }
}
