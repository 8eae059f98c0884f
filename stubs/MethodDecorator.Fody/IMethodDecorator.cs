// Stand-in for the interface of MethodDecorator.Fody (not served by any registry). An attribute
// that implements it is woven by the weaver in MethodDecorator.Fody/Weaver: Init, OnEntry, the
// body, OnExit; OnException on a throw.
using System;
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces
{
    public interface IMethodDecorator
    {
        void Init(object instance, MethodBase method, object[] args);
        void OnEntry();
        void OnExit();
        void OnException(Exception exception);
    }
}
