#!/usr/bin/env bash
# Substituto do token A3 (um dispositivo): cria com o openssl uma AC de teste "ICP-Brasil" e certificados de
# usuário "NOME:DOCUMENTO", e põe no repositório "My" do usuário do Mono (~/.config/.mono) o certificado válido
# com a sua chave privada (como num token), um válido sem a chave e um vencido.
# Deixa em stubs/token/out os .cer e os .pfx (senha: 1234) para as chamadas de certificados A1:
#   usuario (válido), vencido, futuro (ainda não vigente) e outro (emissor fora da ICP-Brasil).
set -euo pipefail
cd "$(dirname "$0")"
out=out password=1234
mkdir -p "$out"
cd "$out"

# Emite NOME com a AC de teste, de START a END (AAAAMMDDhhmmssZ), e gera NOME.cer e NOME.pfx
issue() {
  openssl req -new -newkey rsa:2048 -nodes -keyout "$1.key" -subj "/CN=$2" -out "$1.csr" 2>/dev/null
  openssl ca -config ca.cnf -batch -notext -in "$1.csr" -out "$1.pem" -startdate "$3" -enddate "$4" 2>/dev/null
  finish "$1"
}
finish() {
  openssl x509 -in "$1.pem" -outform DER -out "$1.cer"
  openssl pkcs12 -export -in "$1.pem" -inkey "$1.key" -passout "pass:$password" -out "$1.pfx" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
}

if [ ! -f usuario.pfx ] || ! openssl x509 -in usuario.pem -noout -checkend 86400 >/dev/null; then
  rm -f ./*
  cat > ca.cnf <<CNF
[ca]
default_ca = teste
[teste]
database = index.txt
new_certs_dir = .
certificate = ca.pem
private_key = ca.key
default_md = sha256
rand_serial = yes
policy = livre
[livre]
commonName = supplied
CNF
  touch index.txt
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 \
    -subj "/O=ICP-Brasil/CN=AC TESTE ICP-Brasil" 2>/dev/null
  now=$(date -u +%Y%m%d%H%M%SZ) year=$(date -u -d '+1 year' +%Y%m%d%H%M%SZ)
  issue usuario "FULANO DE TAL:12345678900" "$now" "$year"
  issue semchave "CICLANO SEM CHAVE:98765432100" "$now" "$year"
  issue vencido "BELTRANO VENCIDO:11122233344" 20200101000000Z 20210101000000Z
  issue futuro "FUTURO:55566677788" 20400101000000Z 20410101000000Z
  openssl req -x509 -newkey rsa:2048 -nodes -keyout outro.key -out outro.pem -days 365 -subj "/CN=OUTRO:99988877766" 2>/dev/null
  finish outro
fi

certmgr -add -c My usuario.cer >/dev/null
certmgr -importKey -c -p "$password" My usuario.pfx >/dev/null
certmgr -add -c My semchave.cer >/dev/null
certmgr -add -c My vencido.cer >/dev/null
echo "Certificados de teste no repositório My do usuário; arquivos em $(pwd)"
