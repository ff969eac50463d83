// A stand-in of SQLiteNetExtensions.Extensions: reads and writes related rows over sqlite-net by the relationship attributes.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class SQLiteExtensions
    {
        /// <summary>Loads the row with this primary key (throws when absent) and its relationships.</summary>
        public static T GetWithChildren<T>(this SQLiteConnection pConn, object pPrimaryKey, bool pRecursive = false) where T : new()
        {
            var element = pConn.Get<T>(pPrimaryKey);
            pConn.GetChildren(element, pRecursive, new HashSet<(Type, object)>());
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection pConn, Expression<Func<T, bool>> pFilter = null, bool pRecursive = false) where T : new()
        {
            var list = (pFilter == null ? pConn.Table<T>() : pConn.Table<T>().Where(pFilter)).ToList();
            var visited = new HashSet<(Type, object)>();
            foreach (var element in list)
            {
                pConn.GetChildren(element, pRecursive, visited);
            }
            return list;
        }

        public static void InsertWithChildren(this SQLiteConnection pConn, object pElement)
        {
            pConn.Insert(pElement);
            pConn.UpdateWithChildren(pElement);
        }

        /// <summary>
        /// Copies the keys of to-one objects into their foreign keys, updates the row, points the
        /// listed one-to-many children at it (unlinking the others) and rewrites its many-to-many links.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection pConn, object pElement)
        {
            var type = pElement.GetType();
            // Read-only relationships are written here too, unlike the real library, which skips a
            // relationship marked ReadOnly on update.
            foreach (var (prop, attr) in Relationships(type).Where(r => r.Attr is ManyToOneAttribute || r.Attr is OneToOneAttribute))
            {
                var value = prop.GetValue(pElement);
                var fk = ForeignKeyTo(type, prop.PropertyType);
                if (value != null && fk != null)
                {
                    fk.SetValue(pElement, Convert.ChangeType(PrimaryKey(pConn, value), fk.PropertyType));
                }
            }
            pConn.Update(pElement);

            var pk = PrimaryKey(pConn, pElement);
            foreach (var (prop, attr) in Relationships(type).Where(r => r.Attr is OneToManyAttribute || r.Attr is ManyToManyAttribute))
            {
                var childType = ElementType(prop.PropertyType);
                var children = ((IEnumerable)prop.GetValue(pElement))?.Cast<object>().ToList() ?? new List<object>();
                var childMap = pConn.GetMapping(childType);
                if (attr is OneToManyAttribute)
                {
                    var fk = ForeignKeyTo(childType, type);
                    var fkCol = childMap.FindColumnWithPropertyName(fk.Name).Name;
                    var keys = children.Select(c => PrimaryKey(pConn, c)).ToList();
                    var keyList = string.Join(",", keys.Select((k, i) => "?"));
                    pConn.Execute($"update \"{childMap.TableName}\" set \"{fkCol}\" = null where \"{fkCol}\" = ?"
                        + (keys.Count > 0 ? $" and \"{childMap.PK.Name}\" not in ({keyList})" : ""), new[] { pk }.Concat(keys).ToArray());
                    foreach (var child in children)
                    {
                        fk.SetValue(child, Convert.ChangeType(pk, fk.PropertyType));
                    }
                    if (keys.Count > 0)
                    {
                        pConn.Execute($"update \"{childMap.TableName}\" set \"{fkCol}\" = ? where \"{childMap.PK.Name}\" in ({keyList})", new[] { pk }.Concat(keys).ToArray());
                    }
                }
                else
                {
                    var inter = ((ManyToManyAttribute)attr).IntermediateType;
                    var originFk = ForeignKeyTo(inter, type);
                    var destFk = ForeignKeyTo(inter, childType);
                    var interMap = pConn.GetMapping(inter);
                    pConn.Execute($"delete from \"{interMap.TableName}\" where \"{interMap.FindColumnWithPropertyName(originFk.Name).Name}\" = ?", pk);
                    foreach (var child in children)
                    {
                        var link = Activator.CreateInstance(inter);
                        originFk.SetValue(link, Convert.ChangeType(pk, originFk.PropertyType));
                        destFk.SetValue(link, Convert.ChangeType(PrimaryKey(pConn, child), destFk.PropertyType));
                        pConn.Insert(link);
                    }
                }
            }
        }

        /// <summary>Deletes each object's row by its primary key.</summary>
        public static void DeleteAll(this SQLiteConnection pConn, IEnumerable<object> pObjects)
        {
            pConn.RunInTransaction(() =>
            {
                foreach (var item in pObjects.ToList())
                {
                    pConn.Delete(item);
                }
            });
        }

        /// <summary>Fills every relationship property; when recursive, descends into the ones marked CascadeRead.</summary>
        static void GetChildren(this SQLiteConnection pConn, object pElement, bool pRecursive, HashSet<(Type, object)> pVisited)
        {
            var type = pElement.GetType();
            var pk = PrimaryKey(pConn, pElement);
            if (!pVisited.Add((type, pk)))
            {
                return;
            }
            foreach (var (prop, attr) in Relationships(type))
            {
                var childType = ElementType(prop.PropertyType);
                var childMap = pConn.GetMapping(childType);
                List<object> loaded;
                if (attr is ManyToOneAttribute || attr is OneToOneAttribute)
                {
                    var fk = ForeignKeyTo(type, childType);
                    var value = fk == null ? null : pConn.Find(fk.GetValue(pElement), childMap);
                    prop.SetValue(pElement, value);
                    loaded = value == null ? new List<object>() : new List<object> { value };
                }
                else
                {
                    string sql;
                    if (attr is OneToManyAttribute)
                    {
                        var fk = ForeignKeyTo(childType, type);
                        sql = $"select * from \"{childMap.TableName}\" where \"{childMap.FindColumnWithPropertyName(fk.Name).Name}\" = ?";
                    }
                    else
                    {
                        var inter = ((ManyToManyAttribute)attr).IntermediateType;
                        var interMap = pConn.GetMapping(inter);
                        var originCol = interMap.FindColumnWithPropertyName(ForeignKeyTo(inter, type).Name).Name;
                        var destCol = interMap.FindColumnWithPropertyName(ForeignKeyTo(inter, childType).Name).Name;
                        sql = $"select * from \"{childMap.TableName}\" where \"{childMap.PK.Name}\" in (select \"{destCol}\" from \"{interMap.TableName}\" where \"{originCol}\" = ?)";
                    }
                    loaded = pConn.Query(childMap, sql, pk);
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                    foreach (var item in loaded)
                    {
                        list.Add(item);
                    }
                    // Inverse properties on the loaded children stay unset here; the real library
                    // points them back at the parent.
                    prop.SetValue(pElement, list);
                }
                if (pRecursive && attr.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                {
                    foreach (var child in loaded)
                    {
                        pConn.GetChildren(child, true, pVisited);
                    }
                }
            }
        }

        static IEnumerable<(PropertyInfo Prop, RelationshipAttribute Attr)> Relationships(Type pType)
        {
            return pType.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        /// <summary>
        /// Matches the key only by its ForeignKey type, and the first match wins; a key named in
        /// the relationship attribute is ignored here, though the real library uses it.
        /// </summary>
        static PropertyInfo ForeignKeyTo(Type pOwner, Type pTarget)
        {
            return pOwner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == pTarget);
        }

        static Type ElementType(Type pType)
        {
            return pType.IsArray ? pType.GetElementType() : pType.IsGenericType ? pType.GetGenericArguments()[0] : pType;
        }

        static object PrimaryKey(SQLiteConnection pConn, object pElement)
        {
            return pConn.GetMapping(pElement.GetType()).PK.GetValue(pElement);
        }
    }
}
