-- The entry script: Startup runs it once Lua is up and the managers are handed to Lua.
-- It holds the Lua globals that the C# side calls; the game's own scripts come from the LK packs (require).

function warn(msg)
    print("warn: " .. tostring(msg))
end

-- metatable of the Lua table of a C# object that was released: any later use is reported
TraceMt = {
    __index = function(t, k) warn("released object read: " .. tostring(k)) end,
    __newindex = function(t, k, v) warn("released object written: " .. tostring(k)) end,
}
