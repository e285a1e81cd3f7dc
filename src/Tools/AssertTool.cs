/*
 * Runtime checks that throw a plain Exception with a fixed message when a condition fails, all
 * through the private Throw helper.
 */
using System;
using System.Collections;

namespace Tools
{
    public class AssertTool
    {
    	public static void AssertNotNull(object obj)
    	{
    		if (obj == null)
    		{
    			Throw("Object cannot be null");
    		}
    	}
    	
    	public static void AssertNull(object obj)
    	{
    		if (obj != null)
    		{
    			Throw("Object has to be null");
    		}
    	}
    
    	public static void ShouldNotBeCalled()
    	{
    		Throw("Function shouldn't be called");
    	}
    
    	public static void NotImplemented()
    	{
    		Throw("Not implemented");
    	}
    
    	public static void AssertIsTrue(bool inBool)
    	{
    		if (!inBool)
    		{
    			Throw("Assertion is not true");
    		}
    	}
    
    	public static void AssertNotEmpty(ICollection list)
    	{
    		// A null collection throws NullReferenceException, not this message.
    		if (list.Count == 0)
    		{
    			Throw("List must not be empty");
    		}
    	}
    
    	public static void AssertEqual(object obj1, object obj2)
    	{
    		// Uses obj1's Equals, so a null obj1 throws NullReferenceException, and a boxed 1
    		// compared with a boxed 1L counts as unequal.
    		if (!obj1.Equals(obj2))
    		{
    			Throw("Objects must be equal");
    		}
    	}
    
    	private static void Throw(string message)
    	{
    		throw new Exception(message);
    	}
    }
}
