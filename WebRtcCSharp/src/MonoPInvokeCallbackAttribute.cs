/*
 * Attribute that records the delegate type a native callback method matches.
 */
namespace WebRtcCSharp {

using System;

public class MonoPInvokeCallbackAttribute : Attribute {
    private Type type;
    public MonoPInvokeCallbackAttribute(Type t) { type = t; }
}

}
