// Replacement for SQLite.Net-PCL: the members the app calls, on top of the served sqlite-net-pcl.
// sqlite-net-pcl honours only its own attributes, so this connection reads SQLite.Net's
// PrimaryKey, AutoIncrement and MaxLength itself for the table it creates and for the key that
// Insert, Update and Delete use. Table<T>() queries run as SQL in sqlite-net-pcl, with their
// predicates put in the form SQLite.Net gave them (see TableQuery).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite.Net.Interop;

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int length) => Value = length;

        public int Value { get; }
    }
}

namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(ISQLitePlatform sqlitePlatform, string databasePath, bool storeDateTimeAsTicks = true)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }

        static bool Tem<A>(TableMapping mapa, TableMapping.Column coluna) where A : Attribute =>
            mapa.MappedType.GetProperty(coluna.PropertyName).IsDefined(typeof(A), true);

        static TableMapping.Column Chave(TableMapping mapa) => mapa.Columns.FirstOrDefault(c => Tem<Attributes.PrimaryKeyAttribute>(mapa, c));

        /// <summary>
        /// Creates the table with its key; on an existing table, adds the columns it lacks.
        /// </summary>
        public new int CreateTable<T>()
        {
            TableMapping mapa = GetMapping<T>();
            var colunas = mapa.Columns.Select(c =>
            {
                PropertyInfo p = mapa.MappedType.GetProperty(c.PropertyName);
                string tipo = p.GetCustomAttribute<Attributes.MaxLengthAttribute>() is Attributes.MaxLengthAttribute max ? "varchar(" + max.Value + ")" : Orm.SqlType(c, StoreDateTimeAsTicks, StoreTimeSpanAsTicks);
                return "\"" + c.Name + "\" " + tipo + (Tem<Attributes.PrimaryKeyAttribute>(mapa, c) ? " primary key" : "") + (Tem<Attributes.AutoIncrementAttribute>(mapa, c) ? " autoincrement" : "");
            });
            Execute("create table if not exists \"" + mapa.TableName + "\" (" + string.Join(", ", colunas) + ")");
            return (int)base.CreateTable<T>();
        }

        /// <summary>
        /// Inserts every column but an AutoIncrement key, which is then set on the object.
        /// </summary>
        public new int Insert(object obj)
        {
            TableMapping mapa = GetMapping(obj.GetType());
            TableMapping.Column auto = mapa.Columns.FirstOrDefault(c => Tem<Attributes.AutoIncrementAttribute>(mapa, c));
            var colunas = mapa.Columns.Where(c => c != auto).ToList();
            int linhas = Execute("insert into \"" + mapa.TableName + "\" (" + string.Join(", ", colunas.Select(c => "\"" + c.Name + "\"")) + ") values (" + string.Join(", ", colunas.Select(c => "?")) + ")",
                colunas.Select(c => c.GetValue(obj)).ToArray());
            if (auto != null)
                auto.SetValue(obj, Convert.ChangeType(ExecuteScalar<long>("select last_insert_rowid()"), auto.ColumnType));
            return linhas;
        }

        public new int Update(object obj)
        {
            TableMapping mapa = GetMapping(obj.GetType());
            TableMapping.Column chave = Chave(mapa) ?? throw new NotSupportedException("Cannot update " + mapa.TableName + ": it has no PK");
            var colunas = mapa.Columns.Where(c => c != chave).ToList();
            return Execute("update \"" + mapa.TableName + "\" set " + string.Join(", ", colunas.Select(c => "\"" + c.Name + "\" = ?")) + " where \"" + chave.Name + "\" = ?",
                colunas.Select(c => c.GetValue(obj)).Append(chave.GetValue(obj)).ToArray());
        }

        public new int UpdateAll(IEnumerable objects) => objects.Cast<object>().Sum(Update);

        public new TableQuery<T> Table<T>() where T : new() => new TableQuery<T>(base.Table<T>());

        public new int Delete(object objectToDelete)
        {
            TableMapping mapa = GetMapping(objectToDelete.GetType());
            TableMapping.Column chave = Chave(mapa) ?? throw new NotSupportedException("Cannot delete " + mapa.TableName + ": it has no PK");
            return Execute("delete from \"" + mapa.TableName + "\" where \"" + chave.Name + "\" = ?", chave.GetValue(objectToDelete));
        }
    }

    /// <summary>
    /// A table query run as SQL by sqlite-net-pcl. As in SQLite.Net, string Contains ignores case
    /// (SQLite.Net ran it as LIKE) and Trim() is SQLite's trim(), which sqlite-net-pcl does not
    /// translate.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T>
    {
        readonly SQLite.TableQuery<T> consulta;

        internal TableQuery(SQLite.TableQuery<T> consulta) => this.consulta = consulta;

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr) => new TableQuery<T>(consulta.Where(Predicado.Ajustar(predExpr)));

        public TableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr) => new TableQuery<T>(consulta.OrderBy(orderExpr));

        public TableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr) => new TableQuery<T>(consulta.OrderByDescending(orderExpr));

        public int Count() => consulta.Count();

        public int Delete(Expression<Func<T, bool>> predExpr) => consulta.Delete(Predicado.Ajustar(predExpr));

        public T FirstOrDefault() => consulta.FirstOrDefault();

        public T FirstOrDefault(Expression<Func<T, bool>> predExpr) => consulta.FirstOrDefault(Predicado.Ajustar(predExpr));

        public IEnumerator<T> GetEnumerator() => consulta.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Predicado : ExpressionVisitor
    {
        /// <summary>
        /// sqlite-net-pcl writes a static call it doesn't know as the SQL function of that name.
        /// </summary>
        public static string Trim(string texto) => texto.Trim();

        internal static Expression<Func<T, bool>> Ajustar<T>(Expression<Func<T, bool>> predicado) => (Expression<Func<T, bool>>)new Predicado().Visit(predicado);

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Method.DeclaringType == typeof(string) && node.Method.Name == "Trim" && node.Arguments.Count == 0)
                return Expression.Call(typeof(Predicado).GetMethod(nameof(Trim)), Visit(node.Object));
            if (node.Method.DeclaringType == typeof(string) && node.Method.Name == "Contains" && node.Arguments.Count == 1 && node.Arguments[0].Type == typeof(string))
                return Expression.Call(Minusculas(Visit(node.Object)), node.Method, Minusculas(Visit(node.Arguments[0])));
            return base.VisitMethodCall(node);
        }

        static Expression Minusculas(Expression texto) => Expression.Call(texto, typeof(string).GetMethod("ToLower", Type.EmptyTypes));
    }
}
