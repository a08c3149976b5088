/*
 * Records one snap-in type together with the description read from it, and hands out an instance
 * through a weak reference. The first instance is made in the constructor, and a new one replaces
 * it through the parameterless constructor once the garbage collector has reclaimed it.
 */
using System;
using System.Collections.Generic;
using Base;

namespace DF
{
    public class SnapInInfoList : System.Collections.Generic.List<SnapInInfo>
    {
    }

	public class SnapInInfo
	{
        Type mType;			// lets us create instances on the fly
        SnapInDescription mDescription;
        /// <summary>
        /// Weak, so the instance can be collected between uses.
        /// </summary>
        WeakReference mInstance;
        public bool ShowInTestDropdown;

        public Type Type { get { return mType; } }
        public SnapInDescription Description { get { return mDescription; } }
        public IEMGSnapIn Instance
        {
            get
            {
                // Callers may get a different object than on an earlier call.
                if (!mInstance.IsAlive)
                {
                    IEMGSnapIn aRetPI = (IEMGSnapIn)Activator.CreateInstance(mType);
                    mInstance = new WeakReference(aRetPI);
                    return aRetPI;
                }
                else
                { 
                    return (IEMGSnapIn)mInstance.Target;
                }
            }
        }//Instance

         // constructor
        public SnapInInfo(Type t)
        {
            mType = t;
            // A type without a parameterless constructor, or one not implementing IEMGSnapIn,
            // throws here.
            IEMGSnapIn aPI = (IEMGSnapIn)Activator.CreateInstance(t);

            mDescription = aPI.Description;
            TestDefinitionBase atest = aPI as TestDefinitionBase;
            if (atest != null)
            {
                ShowInTestDropdown = atest.ShowInDropdown;
            }
            else
            {
                ShowInTestDropdown = false;
            }
            mInstance = new WeakReference(aPI);
             
        }//ctor
    }
//SnapInInfo
}//namespace
