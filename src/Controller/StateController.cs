/*
 * Serves JSON endpoints that list, create, update, delete and run custom actions on a single EF
 * Core entity type, with subclasses customising behaviour through protected virtual hooks that by
 * default pass their input through unchanged. The constructor matches the entity's interfaces to
 * IBaseFilter implementations to build system filters, picks a default sort, and reads its own
 * public properties to collect actions, predicates and filters. Reads run through
 * BaseQueryWithFiltersAsync, which layers the base set, the system filters for the current user,
 * and a JSON filter tree that SetRequestFilters turns into a Dynamic LINQ condition string with
 * numbered parameters. New and SetState map JSON onto the entity with UpdateObjectFromJObject.
 * That mapping accepts only keys whose FieldStates entry is enabled. Both then call the shared
 * Save, which commits, re-reads the row by primary key through the same filter pipeline, and sets
 * _saved so the caller knows whether to run its after-save hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Claims;
using System.Threading.Tasks;
using CoreMore;
using CoreMore.Actions;
using CoreMore.Attributes;
using CoreMore.Dates;
using CoreMore.Layout;
using GlobalizationMore.Properties;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remotion.Linq.Clauses;
using TB.ComponentModel;

namespace CoreMore
{
    /// <summary>
    /// Derived controllers fix the context and entity types. Every query, insert and delete goes
    /// through _context, and each read is shaped by the instance state the constructor prepares:
    /// SystemFilters, pkProperty, sort settings, Actions, Predicates and Filters.
    /// </summary>
    public class StateController<TDbContext, TEntity> : ControllerBase
        where TDbContext : MoreDbContext<TDbContext>
        where TEntity : class
    {
        /// <summary>
        /// Shared by every endpoint and by Save. Save detaches entries from its change tracker
        /// after a concurrency conflict and after a successful re-read.
        /// </summary>
        protected readonly TDbContext _context;

        /// <summary>
        /// Holds the last property resolved on the current sort path. The constructor sets it to
        /// CreateDate when available, and Get overwrites it while walking Sort.Field. Get later
        /// uses its PropertyType to convert Page.Offset, and it is left null when a path segment
        /// cannot be resolved.
        /// </summary>
        protected PropertyInfo sortProperty;
        /// <summary>
        /// Resolved once in the constructor by the exact name "Id". GetActionsForItems uses it to
        /// key the action map, and Save and SetState use its name to build the ["Id", "=", value]
        /// lookups.
        /// </summary>
        protected PropertyInfo pkProperty;
        /// <summary>
        /// Filled by InitActions in the constructor. Get passes the Code of each entry to
        /// GetActionsForItems and also returns the list to the client.
        /// </summary>
        public List<ActionAttribute> Actions { get; set; }

        /// <summary>
        /// Builds a map from primary key to the action codes allowed for that item. It works by
        /// inverting, action by action, the item sets that GetItemsForAction returns. Example: with
        /// actions ["Edit","Del"], items with Id 1 and 2, and the default GetItemsForAction, the
        /// result is {1: [Edit, Del], 2: [Edit, Del]}. An item that no action returns gets no key
        /// at all.
        /// </summary>
        protected virtual async Task<Dictionary<object, List<string>>> GetActionsForItems(IQueryable<TEntity> query, List<string> actions, GetModel model)
        {
            var res = new Dictionary<object, List<string>>();

            foreach (var action in actions)
            {
                // Actions are queried one after another, in the order of the actions list. Get
                // passes an in-memory list wrapped with AsQueryable, so overrides filter loaded
                // items rather than issue database queries.
                var items = await GetItemsForAction(query, action, model);
                foreach (var item in items)
                {
                    var id = pkProperty.GetValue(item);
                    // An item returned for several actions still gets a single list; each action
                    // is appended to it once per occurrence.
                    if (!res.ContainsKey(id))
                    {
                        res.Add(id, new List<string>());
                    }
                    res[id].Add(action);
                }
            }

            return res;
        }
        
        /// <summary>
        /// By default every item permits every action. Overrides narrow the query per action code
        /// to hide an action for particular records.
        /// </summary>
        protected virtual async Task<IQueryable<TEntity>> GetItemsForAction(IQueryable<TEntity> query, string action, GetModel model)
        {
            return query;
        }

        [Authorize]
        [HttpPost("ExecuteAction")]
        public virtual async Task<ActionResult> ExecuteAction([FromBody] ExecuteActionModel model)
        {
            // Type.GetProperty(string) is case-sensitive and searches public members, so the
            // client must send the exact property name as InitActions stored it in
            // ActionAttribute.Code.
            var prop = GetType().GetProperty(model.Action);
            var actionAttribute = prop?.GetCustomAttribute<ActionAttribute>();
            if (prop == null || actionAttribute == null)
            {
                return Ok(new ExecuteActionResult() {Code = ResultCode.ActionNotFound});
            }

            var action = prop.GetValue(this);

            // Every delegate type has an Invoke method whose parameters and return type mirror the
            // delegate's signature. Reflecting on it lets the code tell sync from async delegates
            // without knowing the concrete delegate type.
            var invoke = action.GetType().GetMethod("Invoke");

            if (actionAttribute.SelectionType == SelectionType.Multi)
            {
                // For multi-selection actions Params must arrive as a JSON array, because the hard
                // cast fails for any other token type.
                var parameters = (JArray) model.Params;
                // Only an exact Task<ExecuteActionResult> return type is awaited. Any other return
                // type is invoked synchronously and its result cast directly to
                // ExecuteActionResult.
                if (invoke.ReturnParameter.ParameterType == typeof(Task<ExecuteActionResult>))
                {
                    var res = await (Task<ExecuteActionResult>) invoke.Invoke(action,
                        new object[] { parameters});
                    return Ok(res);
                }

                var result = (ExecuteActionResult) invoke.Invoke(action,
                    new object[] { parameters});
                return  Ok(result);
            }

            if (actionAttribute.SelectionType == SelectionType.Single)
            {
                // Single-selection actions receive Params as a JSON object, so the client sends
                // one record's data rather than an array.
                var parameters = (JObject) model.Params;
                if (invoke.ReturnParameter.ParameterType == typeof(Task<ExecuteActionResult>))
                {
                    var res = await (Task<ExecuteActionResult>) invoke.Invoke(action,
                        new object[] { parameters });
                    return Ok(res);
                }

                var result = (ExecuteActionResult) invoke.Invoke(action, new object[] {parameters});
                return Ok(result);
            }

            // Reached when the attribute's SelectionType is any value other than Multi or Single;
            // the request is answered exactly as if the action did not exist.
            return Ok(new ExecuteActionResult() {Code = ResultCode.ActionNotFound});
        }

        /// <summary>
        /// Starting point of every filtered read, including Save's re-read after a commit. It
        /// returns the plain DbSet so that EF Core model-level query filters still apply until Get
        /// calls IgnoreQueryFilters. Overrides can return a non-Success code or an error text in
        /// the tuple.
        /// </summary>
        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) GetBaseQueryAsync()
        {
            return (_context.Set<TEntity>().AsQueryable(), string.Empty, ResultCode.Success);
        }

        /// <summary>
        /// Restricts the query with the system filters registered for typeEntity, passing the
        /// current user through SetSystemFilters. This is the step that limits reads, deletes and
        /// updates to records visible to the user.
        /// </summary>
        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) BaseQueryWithSystemFilterAsync(
            IQueryable<TEntity> query, JArray filter)
        {
            return SetSystemFilters(query, typeEntity);
        }

        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) BaseQueryWithRequestFilterAsync(
            IQueryable<TEntity> query, JArray filter)
        {
            if (filter != null && filter.Count() > 0)
            {
                var parameters = new List<object>();
                return SetRequestFilters(query, filter, typeEntity, parameters);
            }

            return (query, string.Empty, ResultCode.Success);
        }

        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) BaseQueryWithFiltersAsync(
            JArray filter)
        {
            // Pipeline order is base set, then system filters, then request filter. Only the query
            // of the first two steps is carried forward, and the returned error text and code come
            // from the request-filter step.
            var query = GetBaseQueryAsync().query;

            query = BaseQueryWithSystemFilterAsync(query, filter).query;

            return BaseQueryWithRequestFilterAsync(query, filter);
        }

        [DisplayName(typeof(Resources), "Добавить")]
        /// <summary>
        /// Действие на создание нового объекта
        /// </summary>
        public Action Add { get; set; }

        /// <summary>
        /// Выполнять перед сохранением в базу. В js объект предварительно проходит валидацию
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="jObj"></param>
        /// <returns></returns>
        protected virtual async Task<TEntity> PreInsertAsync(TEntity obj, JObject jObj)
        {
            // Runs in New after the JSON has been mapped but before conversion messages are
            // checked. It may therefore see properties that were assigned null because their value
            // failed to convert.
            return obj;
        }

        /// <summary>
        /// Создание новой записи
        /// </summary>
        /// <param name="jObj">Json объект записи</param>
        /// <returns></returns>
        [Authorize]
        [HttpPost("new")]
        public virtual async Task<Microsoft.AspNetCore.Mvc.ActionResult<JObject>> New([FromBody] JObject jObj)
        {
            // No record exists yet, so the parent check receives a null entity and can judge only
            // from the incoming JSON. A non-Success code ends the request before any object is
            // created.
            var parent = await CheckParentAccessAsync(jObj, null);
            if (parent.code != ResultCode.Success)
            {
                return Ok(new
                {
                    status = "error",
                    code = parent.code,
                    text = parent.error
                });
            }

            // CreateNew builds the instance and lets matching system filters fill defaults. The
            // key it returns is later used to set child foreign keys and to re-read the row after
            // saving.
            var resCreateNew = CreateNew(typeEntity);
            var obj = (TEntity) resCreateNew.obj;
            var pkValue = resCreateNew.pkValue;

            // A default GetModel is passed, so the field whitelist comes from FieldStates as
            // adjusted by ChangeFieldsState with no predicate in the model.
            var updateObject = UpdateObjectFromJObject(pkValue, obj, jObj, new GetModel());
            var fields = updateObject.fields;
            var error = updateObject.error;
            // A fatal mapping error means an unknown property, a key with no enabled FieldState,
            // or a bad child collection. It stops the request before any hook runs, whereas
            // per-field conversion messages are only checked after PreInsertAsync.
            if (!string.IsNullOrEmpty(error))
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.InternalError,
                    text = error
                });
            }

            obj = await PreInsertAsync(obj, jObj);


            // Conversion messages gathered across the object and its nested and child objects are
            // joined one per line into the error text.
            if (fields.Count > 0)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorConverting,
                    text = string.Join(Environment.NewLine, fields)
                });
            }


            // Overrides return false together with a dictionary of messages, which is sent back as
            // the text of a Validate error.
            var validate = await ValidatePreSave(obj);
            if (!validate.success)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.Validate,
                    text = validate.errors,
                    message = string.Join(Environment.NewLine, fields)
                });
            }
            // Order matters here: PreSaveAsync runs on the detached object, AddAsync starts
            // tracking it as Added, and AfterAddPreSaveAsync then works on the tracked instance.
            // Changes made in that last hook are still written by the following save.
            obj = await PreSaveAsync(obj);

            await _context.AddAsync(obj);

            obj = await AfterAddPreSaveAsync(obj);


            // Save commits, re-reads the row through the filtered query using pkValue, and sets
            // _saved. AfterInsertAsync runs only after a successful commit, and its result does
            // not alter the response Save has already built.
            var res = await Save(obj, new GetModel(), pkValue);
            if (_saved)
            {
                obj = await AfterInsertAsync(obj);
            }
            return res;
        }

        /// <summary>
        /// Выполнять перед сохранением в базу, после проверки Validate, после 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual async Task<TEntity> AfterAddPreSaveAsync(TEntity obj)
        {
            // Called after the new entity is tracked and before the commit. Whatever it returns
            // becomes the object Save later detaches.
            return obj;
        }

        /// <summary>
        /// Выполнять после вставки в базу
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual async Task<TEntity> AfterInsertAsync(TEntity obj)
        {
            // Called only when Save committed successfully.
            return obj;
        }

        /// <summary>
        /// Действие на удаление
        /// </summary>
        [DisplayName(typeof(Resources), "Удалить")]
        public Action Del { get; set; }

        /// <summary>
        /// Deletion uses the same base, system and request filter pipeline as reads, so only
        /// records visible to the current user through the system filters can be selected for
        /// removal.
        /// </summary>
        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) GetQueryForDeleteAsync(
            JArray filter)
        {
            return BaseQueryWithFiltersAsync(filter);
        }

        /// <summary>
        /// Выполнить перед удалением
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual async Task ProcessedBeforeDelete(List<TEntity> items)
        {
        }

        [Authorize]
        [HttpPost("delete")]
        /// <summary>
        /// Удаление
        /// </summary>
        /// <param name="filter">Фильтр удаления</param>
        /// <returns></returns>
        public virtual async Task<ActionResult> Delete([FromBody] JArray filter)
        {
            // Any failure from the filter pipeline is reported as ErrorConverting, whatever code
            // the pipeline returned.
            var res = GetQueryForDeleteAsync(filter);
            if (res.code != ResultCode.Success)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorConverting,
                    text = res.error
                });
            }

            var query = res.query;
            // A null or empty filter loads nothing and yields NotFound. Posting an empty array
            // therefore never deletes the whole table.
            var items = filter?.Count() > 0 ? await query.ToListAsync() : new List<TEntity>();
            if (items.Count() == 0)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.NotFound,
                });
            }

            // The hook sees every loaded item before any of them is marked for removal.
            await ProcessedBeforeDelete(items);
            foreach (var item in items)
            {
                // Each matching system filter's Delete is evaluated for the item, because Count
                // walks all of them. The item is passed to Remove only when no filter registered
                // for its runtime type reports check as true.
                if (SystemFilters.Where(c => c.EntityType == item.GetType() && c.Delete(item).check).Count() == 0)
                {
                    _context.Remove(item);
                }
            }

            // All removals are committed in one SaveChangesAsync. The response data lists every
            // loaded item, including any that a system filter kept from being removed.
            await _context.SaveChangesAsync();
            return Ok(new
            {
                status = "success",
                code = ResultCode.Success,
                data = items
            });
        }

        /// <summary>
        /// Функция для инициализации полей контроллера
        /// </summary>
        protected virtual void InitFields()
        {
        }
        
        /// <summary>
        /// Функция для инициализации действий с записями
        /// </summary>
        protected virtual (List<ActionAttribute>, List<Predicate>, List<Filter>) InitActions()
        {
            // Scans the public properties of the concrete controller type, so properties declared
            // in subclasses are included. Each property lands in at most one list: ActionAttribute
            // takes precedence, then FilterAttributte, then an exact Expression<Func<TEntity,
            // bool>> type. The display name comes from DisplayNameAttribute when present,
            // otherwise the property name is used.
            var res = new List<ActionAttribute>();
            var predicates = new List<Predicate>();
            var filters = new List<Filter>();
            var props = GetType().GetProperties();
            foreach (var prop in props)
            {
                var name = prop.Name;
                var displayNameAttribute = prop.GetCustomAttribute<DisplayNameAttribute>();
                if (displayNameAttribute != null)
                {
                    name = displayNameAttribute.Name;
                }
                var action = prop.GetCustomAttribute<ActionAttribute>();
                if (action != null)
                {
                    // The code is the property name because ExecuteAction, Get's RequestSourceCode
                    // and Get's Filters all resolve the property again by this exact name.
                    action.Code = prop.Name;
                    action.Name = name;
                    res.Add(action);
                }
                else
                {
                    var filter = prop.GetCustomAttribute<FilterAttributte>();
                    if (filter != null)
                    {
                        filters.Add(new Filter(prop.Name, name));
                    }
                    else
                    {
                        // The type must match exactly. A predicate stored as a plain Func or as an
                        // Expression over a different type is not listed.
                        if (prop.PropertyType == typeof(Expression<Func<TEntity, bool>>))
                        {
                            predicates.Add(new Predicate(prop.Name, name));
                        }
                    }
                }

            }

            return (res, predicates, filters);
        }

        
        /// <summary>
        /// Функция для установки состояний FieldState
        /// </summary>
        /// <param name="fieldsState"></param>
        /// <param name="obj"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual List<FieldState> ChangeFieldsState(List<FieldState> fieldsState, Object obj, GetModel model)
        {
            // The model yields a predicate property name, or nothing. GetEnabled turns the
            // expression in that property into the names of fields the predicate compares with
            // null or Empty.
            var predicate = Extensions.GetPredicate(model);
            var enabled = GetEnabled(this, predicate);
            var visible = new List<string>();
            (enabled, visible) = ChangeFieldsStateVisibleEnable(fieldsState, enabled, visible, model);

            // When the enabled list is non-empty, it becomes the exact set of editable fields.
            // Example: enabled ["Name"] with states Name and Price sets Name.Disabled false and
            // Price.Disabled true. An empty list leaves every Disabled flag as it was. The
            // FieldState objects are shared with FieldStates and are changed in place.
            if (enabled.Count() > 0)
            {
                foreach (var f in fieldsState)
                {
                    if (enabled.Contains(f.ToString()))
                    {
                        f.Disabled = false;
                    }
                    else
                    {
                        f.Disabled = true;
                    }
                }
            }

            // A field is shown when it is in either the visible or the enabled list, so an enabled
            // field is never hidden. An empty visible list leaves visibility untouched.
            if (visible.Count() > 0)
            {
                foreach (var f in fieldsState)
                {
                    if (visible.Contains(f.ToString()) || enabled.Contains(f.ToString()))
                    {
                        f.Visible = true;
                    }
                    else
                    {
                        f.Visible = false;
                    }
                }
            }

            return fieldsState;
        }

        /// <summary>
        /// Функция для изменения признаков видимости и состояний полей записи
        /// </summary>
        /// <param name="fieldsState"></param>
        /// <param name="enabled"></param>
        /// <param name="visible"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual (List<string> enabled, List<string> visible) ChangeFieldsStateVisibleEnable(
            List<FieldState> fieldsState, List<string> enabled, List<string> visible, GetModel model)
        {
            // Default hook returns both lists unchanged. Overrides add field names to make extra
            // fields editable or visible for the given model.
            return (enabled, visible);
        }

        /// <summary>
        /// Reads the named property of the controller as a lambda and flattens it with
        /// FindEnableByPredicate. It then collects the left side of every equality whose right side
        /// reads "null" or "Empty". Example: c =&gt; c.ApprovedBy == null &amp;&amp; c.Note == "x"
        /// yields ["ApprovedBy"]. A comparison with string.Empty reaches this code as a member
        /// access named Empty, so it also matches.
        /// </summary>
        protected List<string> GetEnabled(ControllerBase controller, string predicate)
        {
            var res = new List<string>();
            if (string.IsNullOrEmpty(predicate))
            {
                return res;
            }

            var exp = controller.GetType().GetProperty(predicate).GetValue(controller);
            var find = FindEnableByPredicate((LambdaExpression)exp);
            var fields = find.fields;
            var lst = find.listOfConditions;

            for (int i = 0; i < fields.Count(); i++)
            {
                // Conditions are scanned only for indexes below the number of rendered fields, and
                // each condition list is addressed by the same index as its field.
                foreach (var c in lst[i].Where(c => c.Item2 == ExpressionType.Equal && (c.Item3 == "null" || c.Item3 == "Empty")))
                {
                    res.Add(c.Item1);
                }
            }

            return res;
        }

        /// <summary>
        /// Walks an expression tree recursively and returns four things: fields, the text rendering
        /// of each alternative; listOfConditions, the tuples (left, operator, right) belonging to
        /// each alternative; first, which tells a parent member access whether fields[0] can serve
        /// as a path prefix; and oneField, the plain name of a leaf operand.
        /// </summary>
        protected (List<string> fields, List<List<Tuple<string, ExpressionType, string>>> listOfConditions, bool first,
            string oneField) FindEnableByPredicate(Expression exp)
        {
            var fields = new List<string>();
            var listOfConditions = new List<List<Tuple<string, ExpressionType, string>>>();


            // Only these six binary node types are decomposed. Comparisons such as LessThan or
            // GreaterThan fall through to the final branch and contribute nothing.
            if (exp.NodeType == ExpressionType.And || exp.NodeType == ExpressionType.AndAlso
                                                       || exp.NodeType == ExpressionType.Equal || exp.NodeType == ExpressionType.NotEqual
                                                       || exp.NodeType == ExpressionType.Or || exp.NodeType == ExpressionType.OrElse)
            {
                var expb = (BinaryExpression)exp;
                var findLeft = FindEnableByPredicate(expb.Left);
                var leftFields = findLeft.fields;
                var leftListOfConditions = findLeft.listOfConditions;
                var left0 = findLeft.oneField;
                var findRight = FindEnableByPredicate(expb.Right);
                var rightFields = findRight.fields;
                var rightListOfConditions = findRight.listOfConditions;
                var right0 = findRight.oneField;

                // Or concatenates the two sides and keeps only the first condition list of each.
                // Example: a == null || b == null gives two alternatives, and GetEnabled returns
                // both a and b.
                if (exp.NodeType == ExpressionType.Or || exp.NodeType == ExpressionType.OrElse)
                {
                    fields.AddRange(leftFields);
                    listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>(leftListOfConditions[0]));
                    fields.AddRange(rightFields);
                    listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>(rightListOfConditions[0]));
                }
                else
                {
                    // And and equality nodes combine every left alternative with every right one.
                    // With one alternative per side this produces exactly one rendered field.
                    for (int i = 0; i < leftFields.Count(); i++)
                    {
                        for (int j = 0; j < rightFields.Count(); j++)
                        {
                            // Leaves carry oneField, while composite nodes return an empty one. A
                            // direct tuple is therefore produced only when both operands are
                            // simple members or constants, as in (ApprovedBy, Equal, null).
                            if (!string.IsNullOrEmpty(left0) && !string.IsNullOrEmpty(right0))
                            {
                                listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>()
                                    {new Tuple<string, ExpressionType, string>(left0, exp.NodeType, right0)});
                            }

                            // For And and AndAlso, the condition lists of the two sides are
                            // merged, so every equality nested under a conjunction reaches
                            // GetEnabled.
                            if (exp.NodeType == ExpressionType.And || exp.NodeType == ExpressionType.AndAlso)
                            {
                                var c = new List<Tuple<string, ExpressionType, string>>(leftListOfConditions[i]);
                                c.AddRange(rightListOfConditions[j]);
                                listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>(c));
                            }

                            // Renders the pair as text, for example "(ApprovedBy Equal null)".
                            fields.Add($"({leftFields[i]} {exp.NodeType} {rightFields[j]})");
                        }
                    }
                }

                return (fields, listOfConditions, true, string.Empty);
            }
            else  if (exp.NodeType == ExpressionType.MemberAccess)
            {
                // Builds a dotted member path by recursing into the owner expression. Example:
                // c.Customer.Name becomes "Customer.Name". The lambda parameter contributes no
                // fields and first is false, so the path starts after the parameter.
                var expm = (MemberExpression)exp;
                var prefix = string.Empty;
                if (expm.Expression != null)
                {
                    var findExp = FindEnableByPredicate(expm.Expression);
                    var expFieldList = findExp.fields;
                    var expFirst = findExp.first;
                    prefix += expFirst ? expFieldList[0] + "." : "";
                }

                fields.Add(prefix + expm.Member.Name);
                // An empty condition list is added so that listOfConditions stays aligned
                // one-to-one with fields.
                listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>());
                return (fields, listOfConditions, true, prefix + expm.Member.Name);
            }
            else  if (exp.NodeType == ExpressionType.Constant)
            {
                var expc = (ConstantExpression)exp;
                // A null constant is rendered as the text "null", which is the value GetEnabled
                // looks for. Constants add no condition list.
                var val = expc.Value == null ? "null" : expc.Value.ToString();
                fields.Add(val);
                return (fields, listOfConditions, true, val);
            }
            else  if (exp.NodeType == ExpressionType.Convert)
            {
                // Conversions such as nullable casts pass the operand's fields and oneField
                // through, so (int?)c.Count still names Count. Condition lists are not carried up,
                // and first is false.
                var expu = (UnaryExpression)exp;
                var find = FindEnableByPredicate(expu.Operand);
                var fieldsExp = find.fields;
                var oneFieldExp = find.oneField;
                foreach (var f in fieldsExp)
                {
                    fields.Add(f);
                }

                return (fields, listOfConditions, false, oneFieldExp);

            }
            else  if (exp.NodeType == ExpressionType.Parameter)
            {
                // The lambda parameter contributes nothing, which is why member paths omit it.
                return (fields, listOfConditions, false, string.Empty);
            }
            else  if (exp.NodeType == ExpressionType.Not)
            {
                // Each field is prefixed with "!" and paired with an empty condition list, so
                // equalities under a negation never reach GetEnabled's scan.
                var expn = (UnaryExpression)exp;
                var find = FindEnableByPredicate(expn.Operand);
                var fieldNotList = find.fields;
                foreach (var f in fieldNotList)
                {
                    fields.Add("!" + f);
                    listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>());
                }

                return (fields, listOfConditions, false, string.Empty);
            }
            else  if (exp.NodeType == ExpressionType.Call)
            {
                // Method calls are rendered as Name(firstArgument), for example "Count(c.Items)".
                // Count adds a placeholder tuple with empty names. Where recurses into its source
                // and its predicate but keeps only the source's oneField. Any other method adds an
                // empty condition list.
                var expCall = (MethodCallExpression)exp;
                var oneField = string.Empty;
                switch (expCall.Method.Name)
                {
                    case "Count":
                    {
                        Console.WriteLine("Зависимость от других процессов");
                        listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>()
                            {new Tuple<string, ExpressionType, string>("", exp.NodeType, "")});

                        oneField = FindEnableByPredicate(expCall.Arguments[0]).oneField;

                        break;
                    }
                    case "Where":
                    {
                        oneField = FindEnableByPredicate(expCall.Arguments[0]).oneField;
                        FindEnableByPredicate(expCall.Arguments[1]);
                        break;
                    }
                    default:
                    {
                        listOfConditions.Add(new List<Tuple<string, ExpressionType, string>>());
                        break;
                    }
                }

                fields.Add(expCall.Method.Name + "(" + expCall.Arguments[0] + ")");
                return (fields, listOfConditions, false, oneField);
            }
            else  if (exp.NodeType == ExpressionType.Lambda)
            {
                // A lambda is unwrapped to its body, whose fields and condition lists are returned
                // unchanged.
                var expLambda = (LambdaExpression)exp;
                var find = FindEnableByPredicate(expLambda.Body);
                fields.AddRange(find.fields);
                return (fields, find.listOfConditions, false, string.Empty);
            }
            else

            {
                // Any other node type has its type name written to the console and yields empty
                // results.
                Console.WriteLine(exp.GetType().FullName);
                return (fields, listOfConditions, false, string.Empty);
            }
        }

        /// <summary>
        /// Used by Get when the request names no sort field. Get sets it to CreateDate on first use
        /// if it is empty and the entity implements ICreateDateEntity.
        /// </summary>
        public string DefaultSortField { get; set; }

        /// <summary>
        /// Returned unchanged to the client as envField in every Get response.
        /// </summary>
        public string EnvironmentFieldForSelect { get; set; }

        /// <summary>
        /// Устанавливает вывод для части BadgeGroup
        /// </summary>
        public Group Group { get; set; }

        /// <summary>
        /// Установка фильтров при получении записей. Не применяется для методов с пагинацией (кроме метода Get - фильтры будут применены в конечном запросе)
        /// </summary>
        /// <returns></returns>
        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) GetQueryForGetAsync(JArray filter)
        {
            // Default read query is the full filter pipeline. Get applies sorting, predicates,
            // search and paging on top of whatever this returns.
            return BaseQueryWithFiltersAsync(filter);
        }

        /// <summary>
        /// Receives the search text already lower-cased by Get. The default ignores it, so search
        /// has no effect until this hook is overridden.
        /// </summary>
        protected virtual async Task<IQueryable<TEntity>> GetQueryForGetSearchAsync(IQueryable<TEntity> query,
            string queryText)
        {
            return query;
        }

        /// <summary>
        /// Получение записей
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPost("get")]
        public virtual async Task<ActionResult> Get([FromBody] GetModel model)
        {
            // Get builds the page in a fixed order: filter pipeline, optional trash view, sort,
            // predicate, named filters, search, count, paging, Take, SelectQuery, materialisation,
            // extra items, field states, then per-item actions. Counting after search but before
            // paging makes rowCount the total number of matches rather than the size of the page.
            var res = GetQueryForGetAsync(model.Filter);
            var query = res.query;
            var error = res.error;
            var code = res.code;
            if (code != ResultCode.Success)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorConverting,
                    text = error
                });
            }
            // IgnoreQueryFilters switches off EF Core model-level query filters for this query
            // only. The Where clauses already added by the pipeline remain in place.
            if (model.InTrash)
            {
                
                query = query.IgnoreQueryFilters();
            }

            if (model.Sort == null)
            {
                // A request without a sort object defaults to descending order on the default
                // field.
                model.Sort = new SortModel() {Type = SortType.Desc};
            }

            // The CreateDate fallback is stored on the instance, so later reads in the same
            // instance reuse it.
            if (string.IsNullOrEmpty(DefaultSortField))
            {
                if (typeEntity.GetInterfaces().Contains(typeof(ICreateDateEntity)))
                {
                    DefaultSortField = "CreateDate";
                }
            }

            if (string.IsNullOrEmpty(model.Sort.Field))
            {
                model.Sort.Field = DefaultSortField;
            }

            if (string.IsNullOrEmpty(model.Sort.Field))
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorSortField,
                    text = $"Sort.Field={model.Sort.Field} not found in {typeEntity.FullName}"
                });
            }

            var t = typeEntity;

            string sortPath = String.Empty;
            // Each dotted segment has its first letter upper-cased and is resolved on the type of
            // the previous property. Example: "customer.name" resolves Customer on the entity and
            // Name on Customer's type, giving sortPath "Customer.Name" with sortProperty set to
            // Name.
            foreach (var field in model.Sort.Field.Split('.'))
            {
                if (!string.IsNullOrEmpty(sortPath))
                {
                    sortPath += ".";
                }

                sortProperty = t.GetProperty(field.Substring(0, 1).ToUpper() + field.Substring(1));
                if (sortProperty == null)
                {
                    // Stopping leaves sortProperty null, which the check below turns into
                    // ErrorSortField.
                    break;
                }
                sortPath += sortProperty.Name;
                t = sortProperty.PropertyType;
            }

            // The resolved path is stored for the Dynamic LINQ strings used by OrderBy and by the
            // keyset condition further down.
            sortPropertyName = sortPath;

            if (sortProperty == null)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorSortField,
                    text = $"Sort.Field={model.Sort.Field} not found in {typeEntity.FullName}"
                });
            }

            if (model.Sort.Type == SortType.Asc)
            {
                query = query.OrderBy($"{sortPropertyName} ASC");
            }
            else
            {
                query = query.OrderBy($"{sortPropertyName} DESC");
            }

            // For predicate sources, RequestSourceCode names a controller property holding an
            // Expression<Func<TEntity, bool>>, the same kind of property InitActions lists in
            // Predicates.
            if (model.RequestSourceType == RequestSourceType.Predicate ||
                model.RequestSourceType == RequestSourceType.MenuPredicate)
            {
                var predicatePropertyInfo = GetType().GetProperty(model.RequestSourceCode);
                query = query.Where((Expression<Func<TEntity, bool>>) predicatePropertyInfo.GetValue(this));
            }

            if (model.Filters != null)
            {
                // Each entry names another predicate property, and chaining Where combines them
                // all with AND.
                foreach (var f in model.Filters)
                {
                    var predicatePropertyInfo = GetType().GetProperty(f);
                    query = query.Where((Expression<Func<TEntity, bool>>) predicatePropertyInfo.GetValue(this));
                }
            }

            if (!string.IsNullOrEmpty(model.Query))
            {
                query = await GetQueryForGetSearchAsync(query, model.Query.ToLower());
            }

            long? rowCount = null;
            // The count runs as a separate database query over the filtered and sorted query.
            if (model.WithCount)
            {
                rowCount = await query.LongCountAsync();
            }

            // OnlyCount returns before any rows are fetched. rowCount is null unless WithCount was
            // also set.
            if (model.OnlyCount)
            {
                return Ok(new
                {
                    status = "success",
                    code = ResultCode.Success,
                    rowCount = rowCount
                });
            }

            if (model.Page != null)
            {
                // Offset means one of two things. For a DateTimeOffset sort property it is a
                // keyset bound: rows strictly after it in ascending order, or strictly before it
                // in descending order. For any other sort property it must first convert to that
                // property's type and is then used as a row count for Skip. Example: sorting by a
                // string Name with offset "20" converts to "20" and then skips 20 rows.
                if (model.Page.Offset != null)
                {
                    var pageCondition = model.Sort.Type == SortType.Asc ? ">" : "<";
                    if (!model.Page.Offset.IsConvertibleTo(sortProperty.PropertyType))
                    {
                        return Ok(new
                        {
                            status = "error",
                            code = ResultCode.ErrorConverting,
                            text = $"Page.Offset don't convert to {sortProperty.PropertyType}"
                        });
                    }

                    var objV = model.Page.Offset.To(sortProperty.PropertyType);
                    if (sortProperty.PropertyType == typeof(DateTimeOffset) ||
                        sortProperty.PropertyType == typeof(DateTimeOffset?))
                    {
                        query = query.Where($"{sortPropertyName} {pageCondition} @0", objV);
                    }
                    else
                    {
                        query = query.Skip(Convert.ToInt32(objV));
                    }
                }
            }
            else
            {
                // With no page object, an empty PageModel is created so that the size rules below
                // still apply.
                model.Page = new PageModel();
            }

            // A size of 0 becomes 10 and anything above 100 is capped at 100. Other values are
            // used as given.
            if (model.Page.Size == 0)
            {
                model.Page.Size = 10;
            }
            else if (model.Page.Size > 100)
            {
                model.Page.Size = 100;
            }

            query = query.Take<TEntity>(model.Page.Size);

            // SelectQuery runs last before materialisation, after filtering, sorting and paging.
            var items = await SelectQuery(query).ToListAsync();
            // Extra items are appended after Take, so the returned list can be longer than the
            // page size.
            var addedItems = await AddItemsAfterGetAsync();
            if (addedItems.Count() > 0)
            {
                items.AddRange(addedItems);
            }

            // A state with ForSourceTypes is shown only when that list contains the current
            // request source. States with a null list keep their visibility. The shared
            // FieldStates objects are changed in place.
            foreach (var fieldState in FieldStates)
            {
                if (fieldState.ForSourceTypes != null)
                {
                    if (fieldState.ForSourceTypes.Count() > 0 &&
                        fieldState.ForSourceTypes.Contains(model.RequestSourceType))
                    {
                        fieldState.Visible = true;
                    }
                    else
                    {
                        fieldState.Visible = false;
                    }
                }
            };
            // Only a Detail request with at least one row passes its first item to
            // ChangeFieldsState; otherwise the object is null. The result is wrapped under the
            // name items.
            var fieldsState = new
            {
                items = ChangeFieldsState(FieldStates, items.Count() == 0 || model.RequestSourceType != RequestSourceType.Detail ? null : items[0], model)
            };

            // The hook's return value is not used. Only in-place changes to the loaded items reach
            // the response.
            await ProcessedAfterGet(items, model);
            // Action permissions are worked out over the loaded page in memory, keyed by primary
            // key.
            var actionsForItems = await GetActionsForItems(items.AsQueryable(),
                Actions.Select(c => c.Code).ToList(), model);
            return Ok(new
            {
                status = "success",
                code = ResultCode.Success,
                data = items,
                actionsForItems = actionsForItems,
                filters = Filters,
                layout2 = Layout2,
                layout = Layout,
                actions = Actions,
                badges = Group,
                envField = EnvironmentFieldForSelect,
                options = new
                {
                    enableSearch = EnableSearch,
                    sortFields = SortFields,
                    enableDeleted = EnableDeleted
                },
                predicates = Predicates,
                fieldsState = fieldsState,
                rowCount = rowCount
            });
        }

        /// <summary>
        /// Last chance to reshape the query before it is materialised. It must still produce
        /// TEntity because the result is listed, extended and returned as entities.
        /// </summary>
        protected virtual IQueryable<TEntity> SelectQuery(IQueryable<TEntity> query)
        {
            return query;
        }

        /// <summary>
        /// Функция для выполнения действий с данными после получения результата запроса. Например для подстановки данных из других источников
        /// </summary>
        /// <param name="items"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual async Task<List<TEntity>> ProcessedAfterGet(List<TEntity> items, GetModel model)
        {
            // Runs after the page is loaded and the extra items appended, and before per-item
            // actions are computed.
            return items;
        }

        /// <summary>
        /// Возвращает пустой список, который будет объединен с результирующим списком. Используется для разработки.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<List<TEntity>> AddItemsAfterGetAsync()
        {
            // Items returned here are appended to every Get page after paging. They are not
            // counted in rowCount.
            return new List<TEntity>();
        }

        /// <summary>
        /// Установка основного таба записи, будет выводиться не в стеке
        /// </summary>
        protected BaseLayout Layout2 { get; set; }

        /// <summary>
        /// Список вкладок записи
        /// </summary>
        protected Layout.Layout Layout { get; set; } = new Layout.Layout();

        /// <summary>
        /// Доп. вкладки 
        /// </summary>
        protected List<BaseLayout> Layouts { get; set; } = new List<BaseLayout>();


        /// <summary>
        /// Действия по кнопкам на панели
        /// </summary>
        public List<Predicate> Predicates { get; set; }

        /// <summary>
        /// Фильтры
        /// </summary>
        public List<Filter> Filters { get; set; }

        /// <summary>
        /// Maps a filter key to a function that filters the query itself. When SetRequestFilters
        /// meets such a key, it skips property lookup and calls the function with the query and the
        /// raw value text for any comparison operator, adding nothing to the condition string.
        /// </summary>
        public Dictionary<string, Func<IQueryable<TEntity>, string, IQueryable<TEntity>>> CustomRequestFilters { get; set; } =
            new Dictionary<string, Func<IQueryable<TEntity>, string, IQueryable<TEntity>>>();

        protected (IQueryable<TEntity> query, string error, ResultCode code) SetRequestFilters(IQueryable<TEntity> query,
            JArray filter,
            Type entityType, List<object> parameters, bool not = false)
        {
            var conditions = string.Empty;
            PropertyInfo property = null;
            var parameterKeys = String.Empty;
            // A first element that is not an array marks a leaf or a negation. Otherwise the first
            // element is itself a nested condition.
            if (filter[0].GetType() != typeof(JArray))
            {
                var key = filter[0].ToString();

                if (key == "!")
                {
                    // The inner condition is built as text only and then wrapped as "!(...)".
                    var negated = SetRequestFilters(query, (JArray) filter[1], entityType, parameters, true);
                    query = negated.query;
                    var negatedConditions = "!(" + negated.error + ")";
                    if (negated.code != ResultCode.Success)
                    {
                        return (query, string.Empty, negated.code);
                    }

                    // Only a top-level negation applies the Where. Nested negations hand their
                    // text to the enclosing call.
                    return (@not ? query : query.Where(negatedConditions, parameters.ToArray()), negatedConditions, ResultCode.Success);
                }

                var ownerType = this.typeEntity;
                if (!CustomRequestFilters.ContainsKey(key))
                {
                    // Each dotted segment has its first letter upper-cased and is resolved on the
                    // previous property's type. Example: "customer.name" gives parameterKeys
                    // "Customer.Name" and leaves property set to Name, which is then used to
                    // convert values.
                    foreach (var fieldKey in key.Split('.'))
                    {
                        if (!string.IsNullOrEmpty(parameterKeys))
                        {
                            parameterKeys += ".";
                        }

                        var keyProperty = fieldKey.Substring(0, 1).ToUpper() + fieldKey.Substring(1);
                        property = ownerType.GetProperty(keyProperty);
                        if (property == null)
                        {
                            break;
                        }

                        parameterKeys += property.Name;
                        ownerType = property.PropertyType;
                    }

                    // A key that does not resolve on the entity type fails the whole filter with
                    // ErrorFilterField and empty text.
                    if (property == null)
                    {
                        return (query, string.Empty, ResultCode.ErrorFilterField);
                    }
                }
                else
                {
                    // For a custom key the name is used as is, and property stays null.
                    parameterKeys = key;
                }
            }
            else
            {
                var first = SetRequestFilters(query, (JArray) filter[0], entityType, parameters, true);
                query = first.query;
                if (first.code != ResultCode.Success)
                {
                    return (query, string.Empty, first.code);
                }

                // The nested first condition starts the string, and each following operator and
                // operand pair is appended to it.
                conditions = first.error ?? "";
            }

            // Translates client operators into the C#-style operators used in the condition
            // string. Operators with no entry, such as "<" or ">=", are written as they are.
            var alias = new Dictionary<string, string>();
            alias.Add("or", "||");
            alias.Add("and", "&&");
            alias.Add("=", "==");
            alias.Add("<>", "!=");


            // Reads operator and operand pairs at positions 1-2, 3-4 and so on. A trailing element
            // with no partner is ignored.
            for (int i = 1; i < filter.Count() - 1; i += 2)
            {
                var oper = filter[i].ToString();
                switch (oper)
                {
                    case "or":
                    case "and":
                        // Trace for [["status","=",1],"and",["name","<>","x"]]: the first part
                        // gives "Status == @0", the pair adds " and Name != @1", and parameters
                        // become [1, "x"].
                        var next = SetRequestFilters(query, (JArray) filter[i + 1], entityType, parameters, true);
                        query = next.query;
                        var nextConditions = next.error;
                        if (next.code != ResultCode.Success)
                        {
                            return (query, string.Empty, next.code);
                        }


                        // The operator is written only when both sides produced text, so a nested
                        // custom filter, which adds no text, does not leave a dangling "and".
                        if (!string.IsNullOrEmpty(conditions) && !String.IsNullOrEmpty(nextConditions))
                        {
                            conditions = conditions + " " + oper;
                        }

                        if (!string.IsNullOrEmpty(nextConditions))
                        {
                            conditions = conditions + " " + nextConditions;
                        }
                        break;
                    case "=":
                    case "<>":
                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                    {
                        if (CustomRequestFilters.ContainsKey(parameterKeys))
                        {
                            // The custom function filters the query directly. Its result travels
                            // back to enclosing calls through the returned query rather than
                            // through the condition text.
                            query = CustomRequestFilters[parameterKeys].Invoke(query, filter[i + 1].ToString());
                            break;
                        }

                        conditions = conditions + parameterKeys;
                        var resVal = getValueByPropertyAndValue(property, filter[i + 1]);
                        var val = resVal.val;
                        var valueError = resVal.error;
                        if (!string.IsNullOrEmpty(valueError))
                        {
                            return (query, valueError, ResultCode.ErrorConverting);
                        }

                        // The placeholder number equals the current count of parameters, and the
                        // value is added right afterwards, so @n always points to position n.
                        conditions = conditions + $" {(alias.ContainsKey(oper) ? alias[oper] : oper)} @{parameters.Count()}";
                        parameters.Add(val);
                        break;
                    }
                    case "in":

                        // Example: ["status","in",[1,2]] gives "@0.Contains(Status)", with a List
                        // of the property's type holding 1 and 2 as parameter 0. Each element is
                        // converted separately, and the first failure aborts the filter.
                        conditions = conditions + $"@{parameters.Count()}.Contains({parameterKeys})";
                        var values = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(property.PropertyType));
                        foreach (var filterValue in (JArray) filter[i + 1])
                        {
                            var resVal = getValueByPropertyAndValue(property, filterValue);
                            var val = resVal.val;
                            var valueError = resVal.error;
                            if (!string.IsNullOrEmpty(valueError))
                            {
                                return (query, valueError, ResultCode.ErrorConverting);
                            }

                            values.Add(val);
                        }

                        parameters.Add(values);
                        break;
                }
            }

            // Only the outermost call applies Where, using all parameters gathered by the nested
            // calls.
            if (!string.IsNullOrEmpty(conditions) && !@not)
            {
                query = query.Where(conditions, parameters.ToArray());
            }

            return (query, conditions, ResultCode.Success);
        }


        protected virtual (IQueryable<TEntity> query, string error, ResultCode code) SetSystemFilters(
            IQueryable<TEntity> query, Type type, string propertyName = null)
        {
            // When a property name is given, it becomes a "Name." prefix so that filters can
            // target a nested entity reached through that property.
            var parameterKeys = !String.IsNullOrEmpty(propertyName) ? propertyName + "." : string.Empty;
            // Every system filter whose EntityType equals the given type wraps the query in turn,
            // receiving the current user's id.
            foreach (var fil in SystemFilters.Where(c => c.EntityType == type))
            {
                query = (IQueryable<TEntity>) fil.WhereFilter(query, CurrentUserId, parameterKeys);
            }


            return (query, string.Empty, ResultCode.Success);
        }

        /// <summary>
        /// Finds classes implementing IBaseFilter in the assembly that defines that interface. For
        /// each interface of the entity type, it takes the first class whose generic base type has
        /// that interface as its first type argument. At most one filter is created per interface,
        /// through its parameterless constructor, and it is bound to the entity type.
        /// </summary>
        private List<IBaseFilter> CreateSystemFilters(Type typeEntity)
        {
            var res = new List<IBaseFilter>();
            var interfaces = typeEntity.GetInterfaces();
            var filterTypes = typeof(IBaseFilter).Assembly.GetTypes()
                .Where(c => c.GetInterfaces().Contains(typeof(IBaseFilter))).ToList();
            foreach (var interf in interfaces)
            {
                var filterType = filterTypes
                    .Where(c => c.BaseType.IsGenericType && c.BaseType.GenericTypeArguments[0] == interf)
                    .FirstOrDefault();
                if (filterType != null)
                {
                    var filter = (IBaseFilter) Activator.CreateInstance(filterType);
                    filter.EntityType = typeEntity;
                    res.Add(filter);
                }
            }

            return res;
        }

        /// <summary>
        /// Filled by the constructor and consulted by SetSystemFilters, Delete and CreateNew.
        /// </summary>
        public virtual List<IBaseFilter> SystemFilters { get; set; } =
            new List<IBaseFilter>();
        protected Type typeEntity = typeof(TEntity);

        /// <summary>
        /// Virtual and read in the base constructor, so an override in a subclass already takes
        /// effect while the base constructor is running.
        /// </summary>
        protected virtual Type[] TypesForSystemFilter { get; set; } = new[] {typeof(TEntity)};

        public StateController(TDbContext context)
        {
            _context = context;

            // System filters are built for every listed type. SetSystemFilters later uses only
            // those whose EntityType matches the type it is given.
            foreach (var type in TypesForSystemFilter)
            {
                SystemFilters.AddRange(CreateSystemFilters(type));
            }

            // The key must be named exactly Id.
            pkProperty = typeEntity.GetProperty("Id");
            // For ICreateDateEntity types, CreateDate is offered as the only sort option,
            // descending, and is preselected as the sort property when the entity declares it.
            if (string.IsNullOrEmpty(sortPropertyName))
            {
                if (typeEntity.GetInterfaces().Contains(typeof(ICreateDateEntity)))
                {
                    SortFields = new List<SortField>()
                    {
                        new SortField()
                        {
                            Code = "CreateDate",
                            Name = "Дата создания",
                            Type = SortType.Desc
                        }
                    };
                    sortProperty = typeEntity.GetProperty("CreateDate");
                    if (sortProperty != null)
                    {
                        sortPropertyName = "CreateDate";
                    }
                }
            }
            else
            {
                sortProperty = typeEntity.GetProperty(sortPropertyName);
            }

            // These virtual calls run inside the base constructor, after the subclass's field and
            // property initialisers but before its constructor body. Overrides can therefore rely
            // on initialised properties but not on anything the subclass constructor sets.
            InitFields();
            var actions = InitActions();

            Actions = actions.Item1;
            Predicates = actions.Item2;
            Filters = actions.Item3;
        }

        /// <summary>
        /// Проверка доступа на создание записи. Используется для дочерних записей.
        /// </summary>
        /// <param name="jObj"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual async Task<(ResultCode code, string error)> CheckParentAccessAsync(JObject jObj, TEntity entity)
        {
            // New calls this with a null entity, and SetState calls it with the loaded record. Any
            // non-Success code is returned to the client together with its error text.
            return (ResultCode.Success, string.Empty);
        }

        /// <summary>
        /// Функция выполняемая перед сохранением записи в базу. Может быть в функциях Insert, Update, New
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual async Task<TEntity> PreSaveAsync(TEntity obj)
        {
            // Shared by New and SetState, and runs after validation or mapping and before the
            // commit.
            return obj;
        }

        /// <summary>
        /// Creates the instance through its parameterless constructor and passes it to each system
        /// filter for the type together with the current user. The value returned by the filter
        /// whose typeInterface is IEntity becomes pkValue. Without such a filter pkValue stays
        /// null.
        /// </summary>
        private (object obj, object pkValue) CreateNew(Type type)
        {
            var obj = Activator.CreateInstance(type);
            object pkValue = null;
            SystemFilters.Where(c => c.EntityType == type).ToList().ForEach(c =>
            {
                var res = c.Add(obj, CurrentUserId);
                if (c.typeInterface == typeof(IEntity))
                {
                    pkValue = res.value;
                }
            });
            return (obj, pkValue);
        }

        /// <summary>
        /// Copies a JSON token onto an object recursively and returns the collected conversion
        /// messages and a fatal error text. p carries the path of nested names joined by "_" so
        /// that nested fields are matched against FieldStates. Example: {"address":{"city":"X"}} on
        /// an Owned Address requires enabled states "Address" and "Address_City".
        /// </summary>
        protected (List<string> fields, string error) UpdateObjectFromJObject(object pkValue, Object obj,
            JToken jObj, GetModel model, string p = "")
        {
            if (!string.IsNullOrEmpty(p))
            {
                p += "_";
            }

            string error = string.Empty;

            Type t = obj.GetType();
            var fields = new List<string>();
            // Field states are recomputed for this object and model and used as a whitelist. They
            // are shared objects and are changed in place.
            var changeFields = ChangeFieldsState(FieldStates, obj, model);
            if (jObj is JObject)
            {
                foreach (var child in ((JObject) jObj))
                {
                    var field = child.Key;
                    // JSON keys are camelCase on the client. Upper-casing the first letter turns
                    // "city" into "City".
                    field = field.Substring(0, 1).ToUpper() + field.Substring(1);

                    var fieldValue = child.Value;
                    // Looking at declared members first lets a property redeclared in a subclass
                    // win over its base version, avoiding the ambiguity error GetProperty raises
                    // when two properties share a name. Inherited properties are found by the
                    // fallback.
                    var property = t.GetProperty(field, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                    if (property == null)
                    {
                        property = t.GetProperty(field);
                    }

                    if (property == null)
                    {
                        return (null, $"Property {field} not found in {t.FullName}");
                    }
                    field = p + field;
                    var fieldState = changeFields.Where(c => c.ToString() == field).FirstOrDefault();
                    // A key without an enabled state stops the mapping at once. Properties
                    // assigned from earlier keys stay set on the object.
                    if (fieldState == null || fieldState.Disabled)
                    {
                        return (null, $"{field} not found in FieldStates of {t.FullName}");
                    }
                    // Types marked Owned are handled as embedded values: an empty value resets the
                    // property to a new instance, File values go to Lib.FileFill, and anything
                    // else is mapped recursively.
                    if (property.PropertyType.GetCustomAttribute<OwnedAttribute>() != null)
                    {
                        var jVal = string.IsNullOrEmpty(child.Value.ToString()) ? null : child.Value;

                        if(jVal == null)
                        {
                            property.SetValue(obj, Activator.CreateInstance(property.PropertyType));
                            continue;
                        }
                        if (property.PropertyType == typeof(File))
                        {
                            // The JSON value is parsed as a Guid and handed to Lib.FileFill with
                            // photoUrl and accessors for the object and its File property.
                            Lib.FileFill(this.photoUrl, new[] {Guid.Parse(jVal.ToString())}, () => (obj),
                                (obj2) => (File) property.GetValue(obj), (obj3) => (obj3));
                        }
                        else
                        {
                            var res = UpdateObjectFromJObject(pkValue, property.GetValue(obj), ((JObject) jVal), model,
                                p + property.Name);
                            if (!string.IsNullOrEmpty(res.error))
                            {
                                return (fields, res.error);
                            }

                            fields.AddRange(res.fields);
                        }
                    }
                    else if (property.PropertyType.IsGenericType &&
                             Nullable.GetUnderlyingType(property.PropertyType) == null)
                    {
                        var type = property.PropertyType.GenericTypeArguments[0];

                        var pp = type.GetProperties().Where(c => c.PropertyType == t).ToList();
                        if (pp.Count() > 1)
                        {
                            return (fields, $"{type.FullName} has {pp.Count()} {t.FullName}. Must be 1 or attributes for parent property");
                        }

                        if (pp.Count() == 0)
                        {
                            return (fields, $"{type.FullName} not have {t.FullName}, must be 1");
                        }

                        var parentProperty = pp[0];
                        var childIdProperty = type.GetProperties().Where(c => c.Name.ToLower() == (parentProperty.Name + "Id").ToLower()).FirstOrDefault();
                        if (childIdProperty == null)
                        {
                            return (fields, $"{type.FullName} not have {t.FullName}Id");
                        }

                        // The whole collection is replaced by a new List of the child type built
                        // from the JSON array. Existing children are not merged.
                        var values = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                        foreach (var fieldValueChild in (JArray) child.Value)
                        {
                            // Each child is created through CreateNew, so system filters fill its
                            // defaults and its own key before its fields are mapped.
                            var resCreateNew = CreateNew(type);
                            var childValue = resCreateNew.obj;
                            var childPkValue = resCreateNew.pkValue;
                            childIdProperty.SetValue(childValue, pkValue);
                            var res = UpdateObjectFromJObject(childPkValue, childValue,
                                fieldValueChild, model, p + property.Name);
                            if (!string.IsNullOrEmpty(res.error))
                            {
                                return (fields, res.error);
                            }

                            fields.AddRange(res.fields);
                            values.Add(childValue);
                        }

                        property.SetValue(obj, values);
                    }
                    else
                    {
                        // Scalar values go through getValueByPropertyAndValue. A conversion
                        // failure is recorded as a message, and the property is still assigned the
                        // returned null value.
                        var resVal = getValueByPropertyAndValue(property, fieldValue);
                        var val = resVal.val;
                        var valueError = resVal.error;
                        if (!string.IsNullOrEmpty(valueError))
                        {
                            fields.Add(valueError);
                        }

                        property.SetValue(obj, val);
                    }
                }
            }
            else
            {
                // A non-object token, such as a plain string inside a child array, is written to
                // the property named by the type's DefaultPropertyAttribute. Without that
                // attribute the token is ignored.
                var attr = t.GetCustomAttribute<DefaultPropertyAttribute>();
                if (attr != null)
                {
                    var defaultStrPropertyName = attr.Value;
                    var defaultStrProperty =
                        t.GetProperty(defaultStrPropertyName,
                            BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                    if (defaultStrProperty == null)
                    {
                        defaultStrProperty =
                            t.GetProperty(defaultStrPropertyName);
                    }
                    var resVal = getValueByPropertyAndValue(defaultStrProperty, jObj);
                    var val = resVal.val;
                    var valueError = resVal.error;
                    if (!string.IsNullOrEmpty(valueError))
                    {
                        fields.Add(valueError);
                    }

                    defaultStrProperty.SetValue(obj, val);
                }
            }

            return (fields, error);
        }

        /// <summary>
        /// Geo and File values are serialised back to JSON and deserialised into the target type.
        /// Every other value is converted from its text with IsConvertibleTo and To. Example: the
        /// number 5 for an int property becomes "5" and then 5, while "abc" yields the message "abc
        /// don't convert to System.Int32".
        /// </summary>
        private (object val, string error) getValueByPropertyAndValue(PropertyInfo property, JToken fieldValue)
        {
            if (property.PropertyType == typeof(Geo))
            {
                return (JsonConvert.DeserializeObject<Geo>(JsonConvert.SerializeObject(fieldValue)), string.Empty);
            }
            else if (property.PropertyType == typeof(File))
            {
                return (JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(fieldValue)), string.Empty);
            }
            else if (!fieldValue.ToString().IsConvertibleTo(property.PropertyType))
            {
                return (null, $"{fieldValue} don't convert to {property.PropertyType.FullName}");
            }

            return (fieldValue.ToString().To(property.PropertyType), string.Empty);
        }

        /// <summary>
        /// Функция выполняемая перед сохранением записи в базу. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual async Task<(bool success, Dictionary<string, string> errors)> ValidatePreSave(TEntity obj)
        {
            // The default validation accepts every object and returns an empty message dictionary.
            var validates = new Dictionary<string, string>();
            return (true, validates);
        }

        /// <summary>
        /// Сохранение записи
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="model"></param>
        /// <param name="pkValue">Primary key как object</param>
        /// <returns></returns>
        private async Task<ActionResult> Save(TEntity obj, GetModel model, object pkValue = null)
        {
            // Commits every change the context is tracking, not only obj.
            try
            {
                await _context.SaveChangesAsync();
                // This is the only place _saved becomes true. New and SetState read it to decide
                // whether to run their after-save hooks.
                _saved = true;
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency conflict every pending entry is detached, so the context
                // holds no half-applied changes before the current row is read again.
                var exceptionEntries = _context.ChangeTracker.Entries().Where(c => c.State == EntityState.Added || c.State == EntityState.Modified || c.State == EntityState.Deleted).ToList();
                foreach (var entry in exceptionEntries)
                {
                    entry.State = EntityState.Detached;
                }

                // Re-reads the database row through the filtered pipeline with the filter [Id,
                // "=", pkValue], which becomes "Id == @0". It is returned with fresh field states
                // so the client can show the current data.
                obj = await BaseQueryWithFiltersAsync(new JArray()
                {
                    pkProperty.Name,
                    "=",
                    pkValue
                }).query.FirstOrDefaultAsync();

                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ConcurrencyInvalid,
                    data = new {obj = obj, fieldStates = ChangeFieldsState(FieldStates, obj, model)}
                });
            }
            catch (Exception e)
            {
                // Any other failure returns its message as InternalError. Pending changes stay
                // tracked in the context.
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.InternalError,
                    text = e.Message
                });
            }

            // Detaching the saved instance makes the re-read build a new object from the database
            // instead of returning the tracked instance through identity resolution.
            _context.Entry(obj).State = EntityState.Detached;
            obj = BaseQueryWithFiltersAsync(new JArray()
            {
                pkProperty.Name,
                "=",
                pkValue
            }).query.FirstOrDefault();
            // A null result means the row could not be read back through the base query and
            // filters after a successful commit.
            if (obj == null)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorGetAfterAdded,
                    data = new {obj = obj}
                });
            }
            // Leaves the context tracking neither the saved instance nor the re-read one.
            _context.Entry(obj).State = EntityState.Detached;

            return Ok(new
            {
                status = "success",
                code = ResultCode.Success,
                data = new {obj = obj, fieldStates = ChangeFieldsState(FieldStates, obj, model)}
            });
        }

        /// <summary>
        /// Действие на получение формы редактирования записи
        /// </summary>
        [DisplayName(typeof(Resources), "Редактировать")]
        public Action Edit { get; set; }

        [Authorize]
        [HttpPost("SetState")]
        public virtual async Task<ActionResult> SetState([FromBody] SetStateModel model)
        {
            // Example: for a Guid key, a string ObjectId must parse as a Guid. Otherwise the
            // request ends with ErrorConverting.
            if (!model.ObjectId.IsConvertibleTo(pkProperty.PropertyType))
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorConverting,
                    text = $"primary key error converting"
                });
            }

            model.ObjectId = model.ObjectId.To(pkProperty.PropertyType);

            var res = BaseQueryWithFiltersAsync(new JArray()
            {
                pkProperty.Name,
                "=",
                model.ObjectId
            });

            var query = res.query;

            // The record is loaded tracked, so the changes made by the mapping below are picked up
            // by SaveChangesAsync in Save.
            var obj = query.FirstOrDefault();

            if (obj == null)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.NotFound
                });
            }
            var parent = await CheckParentAccessAsync(model.Object, obj);
            if (parent.code != ResultCode.Success)
            {
                return Ok(new
                {
                    status = "error",
                    code = parent.code,
                    text = parent.error
                });
            }

            // A JSON round trip gives a separate copy holding the values from before mapping. It
            // includes only what Json.NET serialises and is passed as oldObj to AfterUpdateAsync.
            var oldObj = JsonConvert.DeserializeObject<TEntity>(JsonConvert.SerializeObject(obj));

            var updateObject = UpdateObjectFromJObject(model.ObjectId, obj, model.Object, new GetModel());
            var fields = updateObject.fields;
            var error = updateObject.error;
            
            // Runs right after mapping and before the error checks, so it also sees an object
            // whose mapping failed part way.
            AfterUpdate(obj);
            
            if (!string.IsNullOrEmpty(error))
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.InternalError,
                    text = error
                });
            }

            if (fields.Count > 0)
            {
                return Ok(new
                {
                    status = "error",
                    code = ResultCode.ErrorConverting,
                    text = string.Join(Environment.NewLine, fields)
                });
            }
            if (typeEntity.GetInterfaces().Contains(typeof(IConcurrencyEntity)))
            {
                // Writing the client's stamp into the original value makes EF Core compare it in
                // the UPDATE when that column is configured as a concurrency token. A stale stamp
                // then matches no row and Save answers with ConcurrencyInvalid.
                _context.Entry(obj).OriginalValues[PostgresSettings.Xmin] = model.ConcurrencyStamp;
            }

            obj = await PreSaveAsync(obj);

            var saveResult = await Save(obj, new GetModel(), model.ObjectId);

            if (_saved)
            {
                // Receives the saved object and the pre-mapping copy, and runs only after a
                // successful commit.
                obj = await AfterUpdateAsync(obj, oldObj);
            }
            return saveResult;
        }

        /// <summary>
        /// Выполняется после записи в базу SetState
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual async Task<TEntity> AfterUpdateAsync(TEntity obj, TEntity oldObj = null)
        {
            // Default keeps the object unchanged. Its return value is not part of the response.
            return obj;
        }
        /// <summary>
        /// Выполняется после обновления записи. Служит для добавления условий для SetState
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual void AfterUpdate(TEntity entity)
        {
        }

        /// <summary>
        /// Sent to the client as options.enableSearch. Searching itself depends on
        /// GetQueryForGetSearchAsync.
        /// </summary>
        protected bool EnableSearch { get; set; }

        /// <summary>
        /// Sent to the client as options.enableDeleted alongside the InTrash request flag.
        /// </summary>
        protected bool EnableDeleted { get; set; }

        /// <summary>
        /// Passed to Lib.FileFill when an Owned File property is set from JSON.
        /// </summary>
        protected virtual string photoUrl { get; set; }

        /// <summary>
        /// Serves both as the whitelist for UpdateObjectFromJObject and as UI state. Get and
        /// ChangeFieldsState change its entries in place.
        /// </summary>
        protected List<FieldState> FieldStates { get; set; } = new List<FieldState>();
        /// <summary>
        /// Returned as options.sortFields. The constructor sets a CreateDate option for
        /// ICreateDateEntity types.
        /// </summary>
        protected List<SortField> SortFields { get; set; }
        /// <summary>
        /// Dotted property path used inside Dynamic LINQ strings, for example "Customer.Name", for
        /// ordering and for the keyset condition.
        /// </summary>
        protected string sortPropertyName { get; set; }
        /// <summary>
        /// Caches the parsed user id. Guid.Empty means not yet parsed or not parseable.
        /// </summary>
        private Guid _currentUserId;

        /// <summary>
        /// Запись сохранена в базу последним вызовом Save
        /// </summary>
        private bool _saved;

        /// <summary>
        /// Parsed lazily from the NameIdentifier claim. When the claim is missing or not a Guid the
        /// value stays Guid.Empty, and parsing is tried again on the next access.
        /// </summary>
        protected Guid CurrentUserId
        {
            get
            {
                if (_currentUserId == Guid.Empty && User != null)
                {
                    Guid.TryParse(User.FindFirst(ClaimTypes.NameIdentifier)?.Value, out _currentUserId);
                }

                return _currentUserId;
            }
        }

        [HttpGet("WarmUp")]
        public IActionResult WarmUp()
        {
            GetBaseQueryAsync().query.Take(5).ToList();
            return Ok("Values is ready!");
        }
    }
}
