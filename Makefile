MCS = mcs -sdk:4.8
STUBS = LD_LIBRARY_PATH=$(CURDIR)/stubs

bin/MC_DISPLib.dll: src/*.cs
	mkdir -p bin
	$(MCS) -target:library -out:$@ src/*.cs

bin/Example.exe: example/Example.cs
bin/Tests.exe: tests/Tests.cs
bin/Example.exe bin/Tests.exe: stubs/ComEvents.cs bin/MC_DISPLib.dll
	$(MCS) -r:bin/MC_DISPLib.dll -out:$@ $(filter %.cs,$^)

stubs/libole32.so: stubs/ole32.c
	gcc -shared -fPIC -o $@ $<

run: bin/Example.exe stubs/libole32.so
	$(STUBS) mono bin/Example.exe

test: bin/Tests.exe bin/Example.exe stubs/libole32.so
	$(STUBS) mono bin/Tests.exe

.PHONY: run test
