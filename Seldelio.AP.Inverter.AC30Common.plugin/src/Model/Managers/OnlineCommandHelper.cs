using _3S.CoDeSys.Core;
using System;
using System.Collections;
using System.Collections.Specialized;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Managers
{
   /// <summary>
   /// This class shall handle online command and online states
   /// </summary>
   internal abstract class OnlineCommandHelper
   {
      /// <summary>
      /// Holds the view together with its state before and after an automatic online switch.
      /// </summary>
      internal class OnlineStateAutoSwitch
      {
#region Fields
         private OnlineState _newOnlineState, _oldOnlineState;
         private IEditorView  _view;
#endregion

#region Construction
         public OnlineStateAutoSwitch(IEditorView view, OnlineState oldOnlineState, OnlineState newOnlineState)
         {
            _view = view;
            _oldOnlineState   =oldOnlineState;
            _newOnlineState   = newOnlineState;
         }
#endregion
#region Properties
         public OnlineState NewOnlineState => _newOnlineState;

         public OnlineState OldOnlineState => _oldOnlineState;

         public IEditorView View => _view;
#endregion
      }

      /// <summary>
      /// Puts every open editor that has no online application yet into online mode for the given
      /// application; errors of a single view are swallowed so the remaining views are still
      /// handled.
      /// </summary>
      public static void NotifyAllEditorsWithOnlineMode(Guid appObjectGuid)
      {
         if (SystemInstances.Engine.Frame != null)
         {
            IEditorView activeView = SystemInstances.Engine.Frame.EditorViewInFront;
            IEditorView[] editorViewsOfObj = SystemInstances.Engine.Frame.GetEditorViews();
            foreach (IEditorView view in editorViewsOfObj)
            {
               try
               {
                  if (view is IHasOnlineMode)
                  {
                     IHasOnlineMode onlineModeView = (IHasOnlineMode)view;
                     // Views already bound to an online application are left untouched.
                     if (onlineModeView.OnlineState.OnlineApplication == Guid.Empty)
                     {
                        if (view is IHasOnlineMode2)
                        {
                           IHasOnlineMode2 onlineMode2 = (IHasOnlineMode2)onlineModeView;
                           // Views that only need notification get the application set on their
                           // current state and skip the instance path lookup.
                           if (onlineMode2 != null && onlineMode2.NotifyOnly())
                           {
                              OnlineState notifyState = onlineMode2.OnlineState;
                              notifyState.OnlineApplication = appObjectGuid;
                              SetOnlineState(onlineMode2, notifyState);
                              continue;
                           }
                        }

                        int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                        IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, view.Editor.ObjectGuid);
                        if (CollectInstancePaths(mos, appObjectGuid, out string[] instancePaths))
                        {
                           // Only an unambiguous object gets switched; with zero or several
                           // instance paths the view stays offline.
                           if (instancePaths.Length == 1)
                           {
                              OnlineState onlineState;
                              onlineState.InstancePath = instancePaths[0];
                              onlineState.OnlineApplication = appObjectGuid;
                              // Skipped when another view of the same object already shows this
                              // online state, so two views never show the same instance.
                              if (!ExistsView(mos, onlineState))
                              {
                                 // The created switch record is not stored or returned.
                                 OnlineStateAutoSwitch autoSwitch = new OnlineStateAutoSwitch(view, onlineModeView.OnlineState, onlineState);
                                 SetOnlineState(onlineModeView, onlineState);
                              }
                           }
                        }
                     }
                  }
               }
               catch
               {
               }
            }
         }
      }

      /// <summary>
      /// True when some open view of the object already has exactly this online state.
      /// </summary>
      private static bool ExistsView(IMetaObjectStub mos, OnlineState onlineState)
      {
         if (SystemInstances.Engine.Frame != null)
         {
            IEditorView[] editors = SystemInstances.Engine.Frame.GetEditorViews(mos);

            foreach (IEditorView view in editors)
            {
               if (view is IHasOnlineMode)
               {
                  IHasOnlineMode onlineModeView = (IHasOnlineMode)view;
                  if (onlineState.Equals(onlineModeView.OnlineState))
                  {
                     return true;
                  }
               }
            }
         }

         return false;
      }

      /// <summary>
      /// set current IOnlineState for the current presentation
      /// </summary>
      /// <param name="hom">the IHasOnlineMode presentation of the of the object</param>
      /// <param name="state">the online state</param>
      private static void SetOnlineState(IHasOnlineMode hom, OnlineState state)
      {
         if (hom != null)
         {
            // Flow control is set after the state, because it depends on the application that the
            // new state names.
            hom.OnlineState = state;
         }

         IHasOnlineMode3 onlineMode3 = hom as IHasOnlineMode3;
         if(onlineMode3 != null)
         {
            if (state.OnlineApplication != Guid.Empty)
            {
               IOnlineApplication12 onlineApp = SystemInstances.OnlineMgr.GetApplication(state.OnlineApplication) as IOnlineApplication12;
               // Flow control is on only when the application can be resolved as
               // IOnlineApplication12 and has it enabled; otherwise it is switched off.
               onlineMode3.FlowControlEnabled = onlineApp != null && onlineApp.FlowControlEnabled;
            }
            else
            {
               onlineMode3.FlowControlEnabled = false;
            }
         }
      }

      /// <summary>
      /// Collects the instance paths of the object in the online applications.
      /// </summary>
      /// <param name="mos">topmost IMetaObject (e.g. PLC-Logic application object)</param>
      /// <param name="onlineApplicationGuid">app object guid.</param>
      /// <param name="result">the collected instance paths</param>
      /// <returns>true if at least one online application was found</returns>
      public static bool CollectInstancePaths(IMetaObjectStub mos, System.Guid onlineApplicationGuid, out string[] result)
      {
         if (mos == null)
         {
            throw new System.ArgumentNullException("mos");
         }
         // Without a primary project there is nothing to resolve; result is null and the method
         // returns false.
         int projectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
         if (projectHandle < 0)
         {
            result = null;
            return false;
         }
         ArrayList appObjGuidsArr = new ArrayList();
         IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, mos.ObjectGuid);
         // Walks up the parent chain until an online application object is found; the walk ends at
         // the root or at a parent that cannot be read.
         while (true)
         {
            if (metaObject.Object is IOnlineApplicationObject)
            {
               IOnlineApplicationObject onlineApplicationObject = (IOnlineApplicationObject)metaObject.Object;
               appObjGuidsArr.Add(onlineApplicationObject.ApplicationGuid);
            }
            else if (metaObject.ParentObjectGuid != Guid.Empty)
            {
               metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, metaObject.ParentObjectGuid);
               if (metaObject != null)
               {
                  continue;
               }
            }

            break;
         }
         if (appObjGuidsArr.Count == 0)
         {
            // When the object lies under no application, every application object of the project
            // is taken as a candidate.
            GetAllAppObjectGuids(projectHandle, appObjGuidsArr);
         }

         // Runs backwards so that RemoveAt does not shift entries that have not been checked yet.
         for (int i = appObjGuidsArr.Count - 1; i >= 0; i--)
         {
            if (!IsApplicationOnline((System.Guid)appObjGuidsArr[i]))
            {
               appObjGuidsArr.RemoveAt(i);
            }
         }
         StringCollection paths = new StringCollection();
         foreach (System.Guid appObjGuid in appObjGuidsArr)
         {
            // An empty application guid accepts every logged-in application.
            if (onlineApplicationGuid == Guid.Empty || onlineApplicationGuid == appObjGuid)
            {

               IMetaObjectStub appObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, appObjGuid);
               string name = GetSignatureName(appObjStub);
               ICompileContext compileContext = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(appObjGuid);
               ISignature sig = compileContext != null ? FindSignature(compileContext, mos) : null;
               if (sig != null)
               {
                  IVariable[] vars;
                  ISignature[] sigs;
                  string[] curSigPaths = compileContext.InstancePaths(sig, out vars, out sigs);
                  if (curSigPaths != null)
                  {
                     foreach (string path in curSigPaths)
                     {
                        // Each path gets the application signature name as a prefix, for example
                        // "Device.App" and "PLC_PRG.fb" give "Device.App.PLC_PRG.fb".
                        string newPath = string.Format("{0}.{1}", name, path);
                        paths.Add(newPath);
                     }
                  }
               }
            }
         }

         result = new string[paths.Count];
         paths.CopyTo(result, 0);

         // The return value tells whether any application is online, not whether any paths were
         // found, so it can be true with an empty result.
         return appObjGuidsArr.Count > 0;
      }

      /// <summary>
      /// Looks first for a direct signature; otherwise looks for a sub-signature with the object's
      /// guid under each ancestor in turn.
      /// </summary>
      private static ISignature FindSignature(ICompileContext compileContext, IMetaObjectStub mos)
      {
         ISignature sig = GetSignature(compileContext, mos);
         if (sig != null)
         {
            return sig;
         }

         Guid searchedGuid = mos.ObjectGuid;
         while (mos.ParentObjectGuid != Guid.Empty)
         {
            int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, mos.ParentObjectGuid);
            ISignature parentSig = GetSignature(compileContext, mos);
            if (parentSig != null)
            {
               ISignature[] subSigs = parentSig.SubSignatures;
               if (subSigs != null)
               {
                  foreach (ISignature sub in subSigs)
                  {
                     if (sub.ObjectGuid == searchedGuid)
                     {
                        return sub;
                     }
                  }
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Gets a new array list and collects all ApplicationObjects
      /// </summary>
      private static void GetAllAppObjectGuids(int nProjectHandle, ArrayList collToFill)
      {
         if (collToFill == null)
         {
            throw new System.ArgumentNullException("collToFill");
         }

         collToFill.Clear();
         Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);

         foreach (Guid objectGuid in guids)
         {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            // Keeps only objects whose type implements IApplicationObject.
            if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
               collToFill.Add(objectGuid);
            }
         }
      }

      /// <summary>
      /// Returns Guid.Empty for an empty guid, a missing project, an object that is not an online
      /// application, or any exception.
      /// </summary>
      internal static Guid GetParentObjectGuid(Guid appObjectGuid)
      {
         Guid resultGuid;
         try
         {
            if (appObjectGuid != Guid.Empty)
            {
               IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
               if (prj != null)
               {
                  IMetaObject appMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(prj.Handle, appObjectGuid);
                  IOnlineApplicationObject appObject = appMetaObject.Object as IOnlineApplicationObject;
                  if (appObject==null)
                  {
                     return Guid.Empty;
                  }

                  return appObject.ParentApplicationGuid;
               }
            }

            resultGuid = Guid.Empty;
         }
         catch
         {
            resultGuid = Guid.Empty;
         }

         return resultGuid;
      }

      private static ISignature GetSignature(ICompileContext compileContext, IMetaObjectStub mos)
      {
         IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle);
         if (project != null)
         {
            // Objects of the main project are matched only against signatures with an empty
            // library path; library objects are matched by the library id.
            string id = project.Library ? project.Id : string.Empty;
            foreach (ISignature sig in compileContext.AllSignatures)
            {
               if (sig.ObjectGuid == mos.ObjectGuid && IsLibraryPathMatch(sig.LibraryPath, id))
               {
                  return sig;
               }
            }
         }
         return null;
      }

      private static string GetSignatureNameByObjectGuid(int nProjectHandle, System.Guid gdObject)
      {
         IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
         if (proj != null)
         {
            foreach (IPreCompileContext preCompileContext in SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, true))
            {
               // The primary project's contexts are the ones with an empty library path.
               if (preCompileContext.LibraryPath == proj.Id ||
                  (proj.Handle == SystemInstances.Engine.Projects.PrimaryProject.Handle && preCompileContext.LibraryPath == ""))
               {
                  ISignature signature = preCompileContext.GetSignature(gdObject);
                  if (signature != null)
                  {
                     return signature.OrgName;
                  }
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Builds a dotted name. For an application the name is prefixed with its device, giving
      /// "Device.App"; for other objects the names of parent folders are prefixed, up to the first
      /// device or application.
      /// </summary>
      public static string GetSignatureName(IMetaObjectStub mos)
      {
         string name = GetSignatureNameByObjectGuid(mos.ProjectHandle, mos.ObjectGuid);
         if (name == null)
         {
            name = mos.Name;
         }
         var path = new System.Text.StringBuilder(name);

         // if not the application, prepend parent object name
         if (!typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
         {
            while (mos.ParentObjectGuid != System.Guid.Empty)
            {
               mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
               if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) ||
                  typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
               {
                  break;
               }
               path.Insert(0, mos.Name + ".");
            }
         }
         else
         {
            Guid devObjectGuid = GetDeviceObjectGuid(mos.ProjectHandle, mos.ObjectGuid);
            IMetaObjectStub parentMos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, devObjectGuid);
            // Expects the application to sit below a device; for an application with no device
            // ancestor, the lookup uses Guid.Empty.
            path.Insert(0, parentMos.Name + ".");
         }
         return path.ToString();
      }

      private static Guid GetDeviceObjectGuid(int nProjectHandle, Guid appObjectGuid)
      {
         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, appObjectGuid);
         while (mos.ParentObjectGuid != Guid.Empty)
         {
            mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
            {
               return mos.ObjectGuid;
            }
         }
         return Guid.Empty;
      }

      private static bool IsApplicationOnline(Guid appObjectGuid)
      {
         try
         {
            IOnlineApplication onlApp = SystemInstances.OnlineMgr.GetApplication(appObjectGuid);
            // A missing application, one not logged in, or an exception all count as offline.
            if (onlApp != null && onlApp.IsLoggedIn)
            {
               return true;
            }
         }
         catch
         {
         }

         return false;
      }

      private static bool IsLibraryPathMatch(string libraryPath, string projectId)
      {
         bool isLibraryPathEmpty = string.IsNullOrEmpty(libraryPath);
         bool isProjectIdEmpty = string.IsNullOrEmpty(projectId);

         // Empty and null count as equal; otherwise the comparison ignores case, for example "Lib"
         // matches "lib".
         if (isLibraryPathEmpty)
            return isProjectIdEmpty;

         if (isProjectIdEmpty)
            return false;

         return string.Equals(libraryPath, projectId, StringComparison.OrdinalIgnoreCase);
      }
   }
}
