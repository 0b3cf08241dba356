// Stand-in for HotChocolate.Data (no version of it is served): [UseProjection] and [UseFiltering] only.
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using HotChocolate.Language;
using HotChocolate.Types;
using HotChocolate.Types.Descriptors;

namespace HotChocolate.Data;

// Projection is left to the resolver: a plain pass-through.
public sealed class UseProjectionAttribute : ObjectFieldDescriptorAttribute
{
    public UseProjectionAttribute([CallerLineNumber] int order = 0) => Order = order;

    protected override void OnConfigure(IDescriptorContext context, IObjectFieldDescriptor descriptor, MemberInfo member)
    {
    }
}

// Adds a `where` argument with the scalar fields of the element type; the IQueryable the field returns keeps
// the rows equal to every field given.
public sealed class UseFilteringAttribute : ObjectFieldDescriptorAttribute
{
    public UseFilteringAttribute([CallerLineNumber] int order = 0) => Order = order;

    protected override void OnConfigure(IDescriptorContext context, IObjectFieldDescriptor descriptor, MemberInfo member)
    {
        var element = ((MethodInfo)member).ReturnType.GetGenericArguments()[0];
        var fields = FilterInputType.Fields(context, element);
        descriptor.Argument("where", a => a.Type(typeof(FilterInputType<>).MakeGenericType(element)));
        descriptor.Use(next => async ctx =>
        {
            await next(ctx);
            // The parsed value holds every field (defaults for those left out): keep those the literal names.
            if (ctx.Result is IQueryable query && ctx.ArgumentLiteral<IValueNode>("where") is ObjectValueNode given
                && ctx.ArgumentValue<object?>("where") is IEnumerable<KeyValuePair<string, object?>> where)
                ctx.Result = Filter(query, element, where.Where(f => given.Fields.Any(g => g.Name.Value == f.Key)), fields);
        });
    }

    private static IQueryable Filter(IQueryable query, Type element, IEnumerable<KeyValuePair<string, object?>> where, Dictionary<string, PropertyInfo> fields)
    {
        var row = Expression.Parameter(element, "x");
        Expression body = Expression.Constant(true);
        foreach (var (name, value) in where)
        {
            var prop = fields[name];
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            var typed = value is null ? null : value is DateTimeOffset d && type == typeof(DateTime) ? d.DateTime : Convert.ChangeType(value, type);
            body = Expression.AndAlso(body, Expression.Equal(Expression.Property(row, prop), Expression.Constant(typed, prop.PropertyType)));
        }
        return query.Provider.CreateQuery(Expression.Call(typeof(Queryable), nameof(Queryable.Where), [element],
            query.Expression, Expression.Quote(Expression.Lambda(body, row))));
    }
}

public static class FilterInputType
{
    // The scalar properties of t by their GraphQL field names.
    public static Dictionary<string, PropertyInfo> Fields(IDescriptorContext context, Type t) => t.GetProperties().Where(p =>
    {
        var u = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
        return u.IsPrimitive || u == typeof(string) || u == typeof(decimal) || u == typeof(DateTime);
    }).ToDictionary(p => context.Naming.GetMemberName(p, MemberKind.InputObjectField));
}

// Input object "<Type>FilterInput": one optional field per scalar property.
public class FilterInputType<T> : InputObjectType
{
    protected override void Configure(IInputObjectTypeDescriptor descriptor)
    {
        descriptor.Name(typeof(T).Name + "FilterInput");
        foreach (var (name, p) in FilterInputType.Fields(descriptor.Extend().Context, typeof(T)))
        {
            var u = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            descriptor.Field(name).Type(u.IsValueType ? typeof(Nullable<>).MakeGenericType(u) : u);
        }
    }
}
