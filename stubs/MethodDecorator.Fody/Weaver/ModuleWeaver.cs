// Stand-in for the MethodDecorator.Fody weaver (not served by any registry). Each method carrying an
// attribute that implements MethodDecorator.Fody.Interfaces.IMethodDecorator becomes:
//   var decorator = new TheAttribute();
//   decorator.Init(this or null, MethodBase.GetMethodFromHandle(method, type), new object[] { args });
//   decorator.OnEntry();
//   try { body; decorator.OnExit(); }
//   catch (Exception ex) { decorator.OnException(ex); throw; }
//   return result;
// Async methods are woven as they stand (the method that starts the state machine).
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    private const string DecoratorInterface = "MethodDecorator.Fody.Interfaces.IMethodDecorator";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "mscorlib";
        yield return "netstandard";
        yield return "System.Runtime";
    }

    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var getMethodFromHandle = ModuleDefinition.ImportReference(FindTypeDefinition("System.Reflection.MethodBase").Methods
            .First(m => m.Name == "GetMethodFromHandle" && m.Parameters.Count == 2));
        var exceptionType = ModuleDefinition.ImportReference(FindTypeDefinition("System.Exception"));

        foreach (var type in ModuleDefinition.GetTypes().ToList())
        {
            foreach (var method in type.Methods.Where(m => m.HasBody))
            {
                foreach (var attribute in method.CustomAttributes.ToList())
                {
                    var decoratorInterface = FindDecoratorInterface(attribute.AttributeType);
                    if (decoratorInterface == null)
                    {
                        continue;
                    }
                    // A decorator with constructor arguments or named values stops the build here,
                    // while MethodDecorator.Fody itself accepts such attributes.
                    if (attribute.HasConstructorArguments || attribute.HasProperties || attribute.HasFields)
                    {
                        throw new WeavingException($"{method.FullName}: decorators with arguments are not supported.");
                    }
                    Weave(method, attribute, decoratorInterface, getMethodFromHandle, exceptionType);
                    WriteInfo($"Decorated {method.FullName} with {attribute.AttributeType.Name}");
                }
            }
        }
    }

    private static TypeDefinition FindDecoratorInterface(TypeReference typeReference)
    {
        var type = typeReference.Resolve();
        while (type != null)
        {
            var found = type.Interfaces.Select(i => i.InterfaceType.Resolve()).FirstOrDefault(i => i?.FullName == DecoratorInterface);
            if (found != null)
            {
                return found;
            }
            type = type.BaseType?.Resolve();
        }
        return null;
    }

    private void Weave(MethodDefinition method, CustomAttribute attribute, TypeDefinition decoratorInterface,
        MethodReference getMethodFromHandle, TypeReference exceptionType)
    {
        MethodReference Interface(string name) => ModuleDefinition.ImportReference(decoratorInterface.Methods.First(m => m.Name == name));

        var body = method.Body;
        body.SimplifyMacros();
        body.InitLocals = true;
        var objectType = ModuleDefinition.TypeSystem.Object;
        var isVoid = method.ReturnType.MetadataType == MetadataType.Void;
        var decorator = new VariableDefinition(ModuleDefinition.ImportReference(attribute.AttributeType));
        var exception = new VariableDefinition(exceptionType);
        var result = isVoid ? null : new VariableDefinition(method.ReturnType);
        body.Variables.Add(decorator);
        body.Variables.Add(exception);
        if (result != null)
        {
            body.Variables.Add(result);
        }

        var instructions = body.Instructions;
        var tryStart = instructions.First();

        // Every return stores its value and goes to the OnExit call at the end of the try block.
        var callOnExit = Instruction.Create(OpCodes.Ldloc, decorator);
        foreach (var ret in instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
        {
            if (result != null)
            {
                ret.OpCode = OpCodes.Stloc;
                ret.Operand = result;
                instructions.Insert(instructions.IndexOf(ret) + 1, Instruction.Create(OpCodes.Br, callOnExit));
            }
            else
            {
                ret.OpCode = OpCodes.Br;
                ret.Operand = callOnExit;
            }
        }

        var end = result != null ? Instruction.Create(OpCodes.Ldloc, result) : Instruction.Create(OpCodes.Ret);
        var handlerStart = Instruction.Create(OpCodes.Stloc, exception);
        var tail = new List<Instruction>
        {
            callOnExit,
            Instruction.Create(OpCodes.Callvirt, Interface("OnExit")),
            Instruction.Create(OpCodes.Leave, end),
            handlerStart,
            Instruction.Create(OpCodes.Ldloc, decorator),
            Instruction.Create(OpCodes.Ldloc, exception),
            Instruction.Create(OpCodes.Callvirt, Interface("OnException")),
            Instruction.Create(OpCodes.Rethrow),
            end,
        };
        if (result != null)
        {
            tail.Add(Instruction.Create(OpCodes.Ret));
        }
        foreach (var instruction in tail)
        {
            instructions.Add(instruction);
        }

        var head = new List<Instruction>
        {
            Instruction.Create(OpCodes.Newobj, ModuleDefinition.ImportReference(attribute.Constructor)),
            Instruction.Create(OpCodes.Stloc, decorator),
            Instruction.Create(OpCodes.Ldloc, decorator),
        };
        if (method.IsStatic)
        {
            head.Add(Instruction.Create(OpCodes.Ldnull));
        }
        else
        {
            head.Add(Instruction.Create(OpCodes.Ldarg_0));
            if (method.DeclaringType.IsValueType)
            {
                head.Add(Instruction.Create(OpCodes.Ldobj, method.DeclaringType));
                head.Add(Instruction.Create(OpCodes.Box, method.DeclaringType));
            }
        }
        head.Add(Instruction.Create(OpCodes.Ldtoken, method));
        head.Add(Instruction.Create(OpCodes.Ldtoken, method.DeclaringType));
        head.Add(Instruction.Create(OpCodes.Call, getMethodFromHandle));
        head.Add(Instruction.Create(OpCodes.Ldc_I4, method.Parameters.Count));
        head.Add(Instruction.Create(OpCodes.Newarr, objectType));
        foreach (var parameter in method.Parameters)
        {
            head.Add(Instruction.Create(OpCodes.Dup));
            head.Add(Instruction.Create(OpCodes.Ldc_I4, parameter.Index));
            head.Add(Instruction.Create(OpCodes.Ldarg, parameter));
            var parameterType = parameter.ParameterType;
            if (parameterType is ByReferenceType byReference)
            {
                parameterType = byReference.ElementType;
                head.Add(Instruction.Create(OpCodes.Ldobj, parameterType));
            }
            if (parameterType.IsValueType || parameterType.IsGenericParameter)
            {
                head.Add(Instruction.Create(OpCodes.Box, parameterType));
            }
            head.Add(Instruction.Create(OpCodes.Stelem_Ref));
        }
        head.Add(Instruction.Create(OpCodes.Callvirt, Interface("Init")));
        head.Add(Instruction.Create(OpCodes.Ldloc, decorator));
        head.Add(Instruction.Create(OpCodes.Callvirt, Interface("OnEntry")));
        for (var i = 0; i < head.Count; i++)
        {
            instructions.Insert(i, head[i]);
        }

        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Catch)
        {
            CatchType = exceptionType,
            TryStart = tryStart,
            TryEnd = handlerStart,
            HandlerStart = handlerStart,
            HandlerEnd = end,
        });
        body.OptimizeMacros();
    }
}
