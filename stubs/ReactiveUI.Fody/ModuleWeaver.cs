// Stands in for the weaver of ReactiveUI.Fody (run by Fody at build time):
// - [Reactive] auto-property: the setter becomes this.RaiseAndSetIfChanged(ref <backing field>, value, "Property").
// - [ObservableAsProperty] property: a field "$Property" (ObservableAsPropertyHelper<T>) is added, which ToPropertyEx
//   sets; the getter returns its Value once it is set, and runs its own body until then.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace ReactiveUI.Fody;

public class ModuleWeaver : BaseModuleWeaver
{
    private const string HelpersNamespace = "ReactiveUI.Fody.Helpers";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        // ReactiveUI is looked up only once something is to be woven.
        MethodReference raiseAndSetIfChanged = null;
        TypeDefinition helperType = null;
        foreach (var type in ModuleDefinition.GetTypes().Where(t => t.IsClass))
        {
            foreach (var property in type.Properties)
            {
                if (HasAttribute(property, "ReactiveAttribute"))
                {
                    raiseAndSetIfChanged ??= ModuleDefinition.ImportReference(
                        FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
                    WeaveReactive(type, property, raiseAndSetIfChanged);
                }

                if (HasAttribute(property, "ObservableAsPropertyAttribute"))
                {
                    helperType ??= FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1");
                    WeaveObservableAsProperty(type, property, helperType);
                }
            }
        }
    }

    private static bool HasAttribute(PropertyDefinition property, string name) =>
        property.CustomAttributes.Any(a => a.AttributeType.Namespace == HelpersNamespace && a.AttributeType.Name == name);

    private void WeaveReactive(TypeDefinition type, PropertyDefinition property, MethodReference raiseAndSetIfChanged)
    {
        var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
        if (backingField is null || property.SetMethod is null)
        {
            // Not an auto-property: its own setter raises the change (as in the UI's hand-written ones).
            return;
        }

        var self = SelfReference(type);
        var raise = new GenericInstanceMethod(raiseAndSetIfChanged);
        raise.GenericArguments.Add(self);
        raise.GenericArguments.Add(backingField.FieldType);

        var body = property.SetMethod.Body;
        body.Instructions.Clear();
        body.Variables.Clear();
        body.ExceptionHandlers.Clear();
        var il = body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, FieldOf(backingField, self));
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, raise);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }

    private void WeaveObservableAsProperty(TypeDefinition type, PropertyDefinition property, TypeDefinition helperType)
    {
        if (property.GetMethod is null)
        {
            WriteError($"{type.FullName}.{property.Name}: [ObservableAsProperty] needs a getter.");
            return;
        }

        var helperOfProperty = ModuleDefinition.ImportReference(helperType).MakeGenericInstanceType(property.PropertyType);
        var field = new FieldDefinition("$" + property.Name, FieldAttributes.Private, helperOfProperty);
        type.Fields.Add(field);

        var openGetValue = ModuleDefinition.ImportReference(helperType.Properties.Single(p => p.Name == "Value").GetMethod);
        var getValue = new MethodReference(openGetValue.Name, openGetValue.ReturnType, helperOfProperty) { HasThis = true };
        var fieldRef = FieldOf(field, SelfReference(type));

        // Until the field is set, the getter falls through to its own original body, unlike
        // ReactiveUI.Fody's weaver, which replaces the body and gives the default value of the
        // property type.
        var body = property.GetMethod.Body;
        body.SimplifyMacros();
        var originalStart = body.Instructions.First();
        var il = body.GetILProcessor();
        il.InsertBefore(originalStart, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(originalStart, il.Create(OpCodes.Ldfld, fieldRef));
        il.InsertBefore(originalStart, il.Create(OpCodes.Brfalse, originalStart));
        il.InsertBefore(originalStart, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(originalStart, il.Create(OpCodes.Ldfld, fieldRef));
        il.InsertBefore(originalStart, il.Create(OpCodes.Callvirt, getValue));
        il.InsertBefore(originalStart, il.Create(OpCodes.Ret));
        body.OptimizeMacros();
    }

    // The type as seen from inside itself (Foo<T> for a generic Foo`1).
    private static TypeReference SelfReference(TypeDefinition type) =>
        type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : type;

    private static FieldReference FieldOf(FieldDefinition field, TypeReference declaringType) =>
        declaringType is GenericInstanceType ? new FieldReference(field.Name, field.FieldType, declaringType) : field;
}
