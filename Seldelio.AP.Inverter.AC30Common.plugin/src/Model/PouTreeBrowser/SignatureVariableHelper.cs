using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    /// <summary>
    /// Resolves instance names and type names against a snapshot of precompiled signatures taken
    /// once at construction; later project changes are not seen until a new helper is built.
    /// </summary>
    public class SignatureVariableHelper
    {
        #region Member
        private List<ISignature> signatures;
        private IPreCompileContext precompiledContextForApp;
        #endregion

        #region "Construction
        public SignatureVariableHelper(Guid guidApplication)
        {
            Initialize(guidApplication);
        }
        #endregion

        #region Public Methods
        public IVariable3 GetVariable(string instanceName)
        {
            bool isVarGlobal;
            string variableType;
            string initialValue;

            return GetVariable(instanceName, out isVarGlobal, out variableType, out initialValue);
        }

        /// <summary>
        /// Out values are always assigned: false and empty strings for a null or empty name,
        /// otherwise whatever the wrapper found, which may still leave the variable null.
        /// </summary>
        public IVariable3 GetVariable(string instanceName, out bool isVarGlobal, out string variableType, out string initialValue)
        {
            isVarGlobal = false;
            variableType = string.Empty;
            initialValue = string.Empty;
            if (!string.IsNullOrEmpty(instanceName))
            {
                var wrapper = new SignatureVariableWrapper(signatures, instanceName);

                var variable = wrapper.Variable;

                variableType = wrapper.VariableType;
                initialValue = wrapper.VariableInitialValue;
                isVarGlobal = wrapper.IsVarGlobal;

                return variable as IVariable3;
            }
            return null;
        }

        /// <summary>
        /// Both outputs stay null for a null or empty name; otherwise the parent signature is
        /// reported even when the variable is not of the IVariable3 type.
        /// </summary>
        public void GetVariable(string instanceName, out ISignature signature, out IVariable3 variable)
        {
            signature = null;
            variable = null;
            if (!string.IsNullOrEmpty(instanceName))
            {
                var wrapper = new SignatureVariableWrapper(signatures, instanceName);
                variable = wrapper.Variable as IVariable3;
                signature = wrapper.ParentSignature;
            }
        }

        /// <summary>
        /// Only the first match is used when several signatures share the name; returns null when
        /// none match.
        /// </summary>
        public ISignature GetSignatureForType(string typeName)
        {
            return precompiledContextForApp.FindSignature(typeName).FirstOrDefault();
        }

        /// <summary>
        /// Compares names exactly against the parent type's members, so a differently cased name or
        /// an unknown parent type yields false.
        /// </summary>
        public bool CheckParentTypeForInstance(string childInstanceName, string parentTypeName)
        {
            bool isChild = false;
            var parent = GetSignatureForType(parentTypeName);
            if (parent != null)
            {
                isChild = parent.All.Where(s => s.OrgName == childInstanceName).Count() > 0;
            }
            return isChild;
        }

        /// <summary>
        /// Only the first member of the signature is checked for the enum flag; a signature with no
        /// members is never reported as an enum.
        /// </summary>
        public ISignature GetSignatureForTypeAndTestForEnum(string instanceName, string typeName, out bool isEnum)
        {
            isEnum = false;
            var signature = precompiledContextForApp.FindSignature(typeName).FirstOrDefault();
            if (signature != null && signature.All.Count() > 0 && signature.All[0].GetFlag(VarFlag.enum_var))
            {
                isEnum = true;
            }
            return signature;
        }

        #endregion

        #region Private Methods
        private void Initialize(Guid guidApplication)
        {
            //The ParseProject method evaluates the project in the current point in time –  
            //so the methods need to be called directly  
            signatures = ((ILanguageModelManager22)SystemInstances.LanguageModelMgr).AllPrecompiledSignatures(true, true).ToList();

            // Library signatures are appended after the project's own, so a lookup that takes the
            // first match prefers project signatures over library ones with the same name.
            precompiledContextForApp = ((ILanguageModelManager22)SystemInstances.LanguageModelMgr).GetPrecompileContext(guidApplication);
            foreach (var compileContext in precompiledContextForApp.LibraryContexts)
            {
                signatures.AddRange(compileContext.AllSignatures);
            }
        }
        #endregion
    }
}
